// Stand-in for the Unity player's host loop (stand-in only, used by the starts, views and tests): runs frames of the engine stand-in.
using System;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// RunFrame: the scene loads asked for, Start for scripts enabled since, FixedUpdate per elapsed fixed step, Update,
    /// the coroutines whose wait is over, the work awaited code posted back, LateUpdate, WaitForEndOfFrame coroutines,
    /// then the objects Destroy was called on. Each frame advances Time by FrameDeltaTime of game time.
    /// </summary>
    public static class EngineHost
    {
        /// <summary>The game time one frame advances the clock by.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;
        public static bool QuitRequested { get; internal set; }

        public static void RunFrame()
        {
            MainThreadContext.SetLoopThread();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(MainThreadContext.instance);
            try
            {
                Time.BeginFrame(FrameDeltaTime);
                SceneManager.ProcessPending();
                Lifecycle.Frame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        /// <summary>
        /// Runs frames until Application.Quit goes through, then takes the objects down as a quitting player does (OnDisable,
        /// OnDestroy). As a player does, a frame takes at least FrameDeltaTime of real time, so game time keeps pace with the clock.
        /// </summary>
        public static void RunUntilQuit()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double due = 0;
            while (!QuitRequested)
            {
                RunFrame();
                due += FrameDeltaTime;
                int wait = (int)((due - clock.Elapsed.TotalSeconds) * 1000);
                if (wait > 0) Thread.Sleep(wait);
            }
            Lifecycle.Clear();
        }

        /// <summary>Stand-in only: the window gaining or losing focus; sends OnApplicationFocus to the scripts.</summary>
        public static void SendFocus(bool focused)
        {
            Lifecycle.Broadcast("OnApplicationFocus", focused);
        }

        /// <summary>Destroys every object and forgets the registered scenes and resources, the quit flag, the log and scene handlers and the clock.</summary>
        public static void Reset()
        {
            Lifecycle.Clear();
            DropDestroyedHandlers();
            Input.Clear();
            SceneManager.Clear();
            Resources.Clear();
            MainThreadContext.Clear();
            Application.Clear();
            Time.Reset();
            Display.Clear();
            // The window back at the main display's size.
            Screen.SetResolution(Display.MainWidth, Display.MainHeight, FullScreenMode.FullScreenWindow);
            FrameDeltaTime = 1f / 60f;
            QuitRequested = false;
        }

        /// <summary>
        /// Static events outlive the objects of a run: so that the next run starts as a fresh process would, each handler whose
        /// target is a destroyed object is taken off the static delegate fields of the scripts' assembly.
        /// </summary>
        static void DropDestroyedHandlers()
        {
            foreach (Type type in typeof(EngineHost).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (field.IsLiteral || field.IsInitOnly || !typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    Delegate handlers = field.GetValue(null) as Delegate;
                    if (handlers == null) continue;
                    Delegate kept = handlers;
                    foreach (Delegate d in handlers.GetInvocationList())
                        if (d.Target is Object o && o == null) kept = Delegate.Remove(kept, d);
                    if (kept != handlers) field.SetValue(null, kept);
                }
            }
        }
    }
}
