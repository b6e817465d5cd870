// Stand-in for UnityEngine types that several stand-in folders refer to; SKELETON declarations, completed by their owners.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour { public static Camera main { get; internal set; } }
}
