// Stand-in for UnityEngine.MonoBehaviour and ScriptableObject: the base of the project's scripts.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>SKELETON: the engine helper adds coroutines, Invoke and the rest.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }
}
