// Stand-in for UnityEngine.SceneManagement.SceneManager and LoadSceneMode: loading a scene runs what the start registered under its name.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// A scene is registered by name with a build action (stand-in only; its build index is the order of registration).
    /// A load takes place at the start of the next frame, as in a player: Single mode destroys the loaded scenes' objects
    /// (not those kept by DontDestroyOnLoad), runs the build (the objects it creates belong to the new scene; their Awake and
    /// OnEnable come once the build is done), makes it the active scene, raises activeSceneChanged and sends OnLevelWasLoaded.
    /// Additive mode adds the scene without changing the active one.
    /// </summary>
    public static class SceneManager
    {
        sealed class PendingLoad
        {
            internal string name;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
        }

        static readonly List<string> order = new List<string>();
        static readonly Dictionary<string, Action> builds = new Dictionary<string, Action>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in only: what loading the named scene creates.</summary>
        public static void Register(string sceneName, Action build)
        {
            if (!builds.ContainsKey(sceneName)) order.Add(sceneName);
            builds[sceneName] = build;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(sceneName, mode, null); }

        /// <summary>The load takes place at the start of the next frame; the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!builds.ContainsKey(sceneName))
            {
                NotRegistered(sceneName);
                return null;
            }
            var op = new AsyncOperation();
            Request(sceneName, mode, op);
            return op;
        }

        public static Scene GetActiveScene() { return new Scene(Lifecycle.ActiveOrDefault()); }

        public static Scene GetSceneByName(string name)
        {
            foreach (Lifecycle.SceneData sd in Lifecycle.scenes)
                if (sd.loaded && sd.name == name) return new Scene(sd);
            return default(Scene);
        }

        static void NotRegistered(string sceneName)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }

        static void Request(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (!builds.ContainsKey(sceneName))
            {
                NotRegistered(sceneName);
                return;
            }
            pending.Add(new PendingLoad { name = sceneName, mode = mode, operation = op });
        }

        /// <summary>Runs the loads asked for since the last frame; called at the start of each frame.</summary>
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                PendingLoad load = pending[0];
                pending.RemoveAt(0);
                Load(load);
            }
        }

        static void Load(PendingLoad load)
        {
            Scene previous = new Scene(Lifecycle.activeScene);
            if (load.mode == LoadSceneMode.Single)
                foreach (Lifecycle.SceneData old in Lifecycle.scenes.ToArray()) Lifecycle.Unload(old);
            var sd = new Lifecycle.SceneData { name = load.name, buildIndex = order.IndexOf(load.name) };
            Lifecycle.scenes.Add(sd);
            if (load.mode == LoadSceneMode.Single) Lifecycle.activeScene = sd;
            Lifecycle.BeginDefer();
            Lifecycle.SceneData outer = Lifecycle.buildingScene;
            Lifecycle.buildingScene = sd;
            try
            {
                builds[load.name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Lifecycle.buildingScene = outer;
                Lifecycle.EndDefer();
            }
            if (load.mode == LoadSceneMode.Single)
            {
                Time.LevelLoaded();
                UnityAction<Scene, Scene> changed = activeSceneChanged;
                if (changed != null)
                {
                    try { changed(previous, new Scene(sd)); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                Lifecycle.Broadcast("OnLevelWasLoaded", sd.buildIndex);
            }
            if (load.operation != null) load.operation.Finish();
        }

        /// <summary>Forgets the registered scenes, pending loads and handlers (EngineHost.Reset).</summary>
        internal static void Clear()
        {
            order.Clear();
            builds.Clear();
            pending.Clear();
            activeSceneChanged = null;
        }
    }
}
