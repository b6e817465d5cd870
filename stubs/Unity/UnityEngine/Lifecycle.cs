// Stand-in for the Unity player's object registry and frame loop: which objects live in which scene, and when their scripts' messages are called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Objects belong to a scene through their root. Scripts get Awake when their object is first active, OnEnable/OnDisable as
    /// their object's active state or their enabled flag changes, Start before their first Update, then Update, FixedUpdate
    /// (per elapsed fixed step) and LateUpdate each frame. Objects built as prefabs (Resources) live in a scene that is never
    /// active, so they get no messages. While a scene, a prefab copy or a build is being put together, Awake/OnEnable wait until
    /// it is complete (as Unity calls them after deserialising), so the fields a builder sets are there when Awake runs.
    /// </summary>
    internal static class Lifecycle
    {
        internal sealed class SceneData
        {
            internal string name;
            internal int buildIndex = -1;
            internal bool loaded = true;
            internal bool live = true;
            internal readonly List<GameObject> roots = new List<GameObject>();
        }

        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static SceneData buildingScene;
        internal static int buildingPrefab;
        static SceneData keptScene;
        static readonly SceneData prefabScene = new SceneData { name = "", live = false, loaded = false };
        static int deferDepth;
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly List<Component> registry = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly HashSet<Object> queued = new HashSet<Object>(new Cloner.IdentityComparer());
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        // ---- scenes and membership ----

        internal static SceneData ActiveOrDefault()
        {
            if (activeScene == null)
            {
                activeScene = new SceneData { name = "Untitled" };
                scenes.Add(activeScene);
            }
            return activeScene;
        }

        internal static SceneData KeptScene()
        {
            if (keptScene == null) keptScene = new SceneData { name = "DontDestroyOnLoad" };
            return keptScene;
        }

        internal static SceneData SceneDataOf(GameObject g) { return g.transform.root.gameObject.sceneData; }
        internal static bool IsLive(GameObject g)
        {
            if (g.destroyed || g.dying) return false;
            SceneData sd = SceneDataOf(g);
            return sd != null && sd.live && sd.loaded;
        }
        internal static int RootIndex(Transform t) { SceneData sd = t.gameObject.sceneData; return sd != null ? sd.roots.IndexOf(t.gameObject) : -1; }

        internal static void Created(GameObject g)
        {
            SceneData sd = buildingPrefab > 0 ? prefabScene : buildingScene ?? ActiveOrDefault();
            g.sceneData = sd;
            sd.roots.Add(g);
            if (deferDepth > 0) deferred.Add(g);
        }

        internal static void ParentChanged(GameObject g, bool wasActiveInHierarchy, SceneData oldScene)
        {
            if (g.transform.parent == null)
            {
                if (g.sceneData == null && oldScene != null) { g.sceneData = oldScene; oldScene.roots.Add(g); }
            }
            else if (g.sceneData != null)
            {
                g.sceneData.roots.Remove(g);
                g.sceneData = null;
            }
            if (deferDepth > 0) { Touch(g); return; }
            if (wasActiveInHierarchy != g.activeInHierarchy) RefreshTree(g);
        }

        internal static void ActiveChanged(GameObject g, bool wasActiveInHierarchy)
        {
            if (deferDepth > 0) { Touch(g); return; }
            if (wasActiveInHierarchy != g.activeInHierarchy) RefreshTree(g);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.owner == null) return;
            if (deferDepth > 0) { Touch(b.owner); return; }
            Refresh(b);
        }

        internal static void ComponentAdded(Component c)
        {
            registry.Add(c);
            if (deferDepth > 0) { Touch(c.owner); return; }
            Refresh(c);
        }

        static void Touch(GameObject g) { if (!deferred.Contains(g)) deferred.Add(g); }

        internal static void BeginDefer() { deferDepth++; }
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            GameObject[] touched = deferred.ToArray();
            deferred.Clear();
            foreach (GameObject g in touched)
                if (!g.destroyed) RefreshTree(g);
        }

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state and its enabled flag.</summary>
        static void Refresh(Component c)
        {
            if (c.destroyed || c.owner == null) return;
            bool active = c.owner.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed) return;
                active = c.owner.activeInHierarchy;
            }
            bool want = active && c.awoken && (!(c is Behaviour b) || b.enabled);
            if (want && !c.enableState)
            {
                c.enableState = true;
                Send(c, "OnEnable");
            }
            else if (!want && c.enableState)
            {
                c.enableState = false;
                Send(c, "OnDisable");
            }
            if (!c.owner.activeInHierarchy && c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        static List<GameObject> Subtree(GameObject g)
        {
            var list = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(g);
            while (stack.Count > 0)
            {
                GameObject x = stack.Pop();
                list.Add(x);
                for (int i = x.transform.children.Count - 1; i >= 0; i--) stack.Push(x.transform.children[i].gameObject);
            }
            return list;
        }

        static void RefreshTree(GameObject g)
        {
            foreach (GameObject x in Subtree(g))
                foreach (Component c in x.components.ToArray())
                    Refresh(c);
        }

        // ---- messages ----

        /// <summary>Calls the named message on the component's runtime type (the most-derived declaration, any access); exceptions are logged.</summary>
        internal static object Send(Component c, string message, params object[] args)
        {
            MethodInfo m = FindMessage(c.GetType(), message, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        static MethodInfo FindMessage(Type type, string message, int parameters)
        {
            var key = (type, message, parameters);
            if (messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == message && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) { found = m; break; }
            messages[key] = found;
            return found;
        }

        /// <summary>Sends a message to every awoken script on an active object (OnApplicationQuit, OnLevelWasLoaded).</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in registry.ToArray())
                if (!c.destroyed && c.awoken && c.owner != null && c.owner.activeInHierarchy) Send(c, message, args);
        }

        // ---- the frame ----

        internal static void Frame()
        {
            foreach (Component c in registry.ToArray())
            {
                if (c.destroyed || !c.enableState || c.started) continue;
                c.started = true;
                if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(routine);
            }
            // Unlike Unity, which limits the fixed steps run in one frame by
            // Time.maximumDeltaTime, this loop runs every step the clock has passed, however long
            // the frame was.
            while (Time.TakeFixedStep())
            {
                foreach (Component c in registry.ToArray())
                    if (!c.destroyed && c.enableState && c.started) Send(c, "FixedUpdate");
                Time.EndFixedStep();
            }
            foreach (Component c in registry.ToArray())
                if (!c.destroyed && c.enableState && c.started) Send(c, "Update");
            Coroutines.Tick(false);
            MainThreadContext.RunPending();
            AudioSource.AdvanceAll(Time.deltaTime);
            UnityEngine.Video.VideoPlayer.AdvanceAll();
            foreach (Component c in registry.ToArray())
                if (!c.destroyed && c.enableState && c.started) Send(c, "LateUpdate");
            Coroutines.Tick(true);
            ProcessDestroyQueue();
            registry.RemoveAll(c => c.destroyed);
            Input.ResetFrame();
        }

        // ---- destruction ----

        internal static void DestroyLater(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (queued.Add(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            for (int i = 0; i < destroyQueue.Count; i++) DestroyNow(destroyQueue[i]);
            destroyQueue.Clear();
            queued.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject g) { if (!g.dying) DestroyGameObject(g); }
            else if (obj is Transform t) Debug.LogError("Destroying the transform component of '" + t.name + "' is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.enableState)
            {
                c.enableState = false;
                Send(c, "OnDisable");
            }
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
            if (c.owner != null) c.owner.components.Remove(c);
        }

        static void DestroyGameObject(GameObject g)
        {
            List<GameObject> all = Subtree(g);
            foreach (GameObject x in all) x.dying = true;
            foreach (GameObject x in all)
                foreach (Component c in x.components.ToArray())
                    Refresh(c);
            foreach (GameObject x in all)
                foreach (Component c in x.components.ToArray())
                    if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
            foreach (GameObject x in all)
            {
                foreach (Component c in x.components) c.destroyed = true;
                x.destroyed = true;
            }
            Transform parent = g.transform.parent;
            if (parent != null) parent.children.Remove(g.transform);
            else if (g.sceneData != null) g.sceneData.roots.Remove(g);
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g == null || !IsLive(g)) return;
            if (g.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneData kept = KeptScene();
            if (g.sceneData == kept) return;
            g.sceneData.roots.Remove(g);
            g.sceneData = kept;
            kept.roots.Add(g);
        }

        /// <summary>Destroys every root of the scene now (OnDisable/OnDestroy) and marks it unloaded.</summary>
        internal static void Unload(SceneData sd)
        {
            foreach (GameObject g in sd.roots.ToArray()) DestroyNow(g);
            sd.loaded = false;
            scenes.Remove(sd);
            if (activeScene == sd) activeScene = null;
        }

        /// <summary>Destroys everything (the loaded scenes, the kept objects and the prefabs) and forgets all state.</summary>
        internal static void Clear()
        {
            var all = new List<SceneData>(scenes);
            if (keptScene != null) all.Add(keptScene);
            foreach (SceneData sd in all) foreach (GameObject g in sd.roots.ToArray()) DestroyNow(g);
            foreach (GameObject g in prefabScene.roots.ToArray()) DestroyNow(g);
            prefabScene.roots.Clear();
            scenes.Clear();
            activeScene = null;
            keptScene = null;
            buildingScene = null;
            buildingPrefab = 0;
            deferDepth = 0;
            deferred.Clear();
            registry.Clear();
            destroyQueue.Clear();
            queued.Clear();
            Coroutines.Clear();
        }

        // ---- searches ----

        static IEnumerable<SceneData> LiveScenes()
        {
            foreach (SceneData sd in scenes.ToArray()) if (sd.loaded) yield return sd;
            if (keptScene != null) yield return keptScene;
        }

        internal static IEnumerable<GameObject> AllLiveObjects()
        {
            return LiveScenes().SelectMany(sd => sd.roots.ToArray()).Where(g => !g.destroyed).SelectMany(Subtree);
        }

        /// <summary>
        /// This stub compares the whole name with each object's name. Unity's GameObject.Find
        /// instead reads a name containing '/' as a path through the hierarchy, so such a name
        /// matches differently here.
        /// </summary>
        internal static GameObject Find(string name) { return AllLiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name); }

        /// <summary>Objects of the type on active objects of the loaded scenes, in hierarchy order.</summary>
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject g in AllLiveObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
