// Stand-in for the UnityEngine.Analytics namespace: the project imports it and uses none of its types.
namespace UnityEngine.Analytics { }
