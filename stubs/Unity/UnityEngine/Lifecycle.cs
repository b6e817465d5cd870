// Stand-in for the Unity player's object registry and frame loop: which objects live in which scene, and when their scripts' messages are called.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>SKELETON: the engine helper replaces these bodies with the real registry and frame loop.</summary>
    internal static class Lifecycle
    {
        static readonly List<GameObject> roots = new List<GameObject>();

        internal static void Created(GameObject g) { roots.Add(g); }
        internal static bool IsLive(GameObject g) { return !g.destroyed; }
        internal static Scene SceneOf(GameObject g) { return default(Scene); }
        internal static void ActiveChanged(GameObject g, bool wasActiveInHierarchy) { }
        internal static void ParentChanged(GameObject g, bool wasActiveInHierarchy) { }
        internal static void EnabledChanged(Behaviour b) { }
        internal static void ComponentAdded(Component c) { }
        internal static int RootIndex(Transform t) { return roots.IndexOf(t.gameObject); }
        internal static IEnumerable<GameObject> AllLiveObjects() { return roots.Where(g => !g.destroyed).SelectMany(g => g.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject); }
        internal static GameObject Find(string name) { return AllLiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name); }
    }
}
