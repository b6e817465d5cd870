// Stand-in for the UnityEngine.XR namespace: the project imports it and uses none of its types.
namespace UnityEngine.XR { }
