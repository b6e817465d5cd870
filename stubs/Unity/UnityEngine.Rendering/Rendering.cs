// Stand-in for the UnityEngine.Rendering namespace: the project imports it and uses none of its types.
namespace UnityEngine.Rendering { }
