// Stand-in for UnityEngine.Resources and TextAsset: the assets the code loads by path, built by what the views registered.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// A registered path is built once, the first time it is loaded (objects created then are prefabs: they get no messages
    /// and are never ticked), and the same object is returned after. An unregistered art path answers a blank placeholder
    /// of the asked type, the same one each time; an unregistered GameObject or component path answers null, as a missing
    /// prefab does. Load without a type takes the asked type from the top folder (Materials: Material; Textures and
    /// Sprites, whose images load as textures: Texture2D; AudioMixers: AudioMixer); other folders answer null.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> built = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
        static bool viewsRegistered;

        /// <summary>
        /// As a player finds the prefabs stored under Resources, the first lookup registers the project's views: each static
        /// class named *Views (002_Arken/Views) that has a public static Register() is called once.
        /// </summary>
        static void RegisterViews()
        {
            if (viewsRegistered) return;
            viewsRegistered = true;
            foreach (Type t in typeof(Resources).Assembly.GetTypes())
            {
                if (!t.IsAbstract || !t.IsSealed || !t.Name.EndsWith("Views")) continue;
                MethodInfo register = t.GetMethod("Register", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (register != null) register.Invoke(null, null);
            }
        }

        /// <summary>Stand-in only: what the path holds.</summary>
        public static void Register(string path, Func<Object> build)
        {
            builders[path] = build;
            built.Remove(path);
        }

        public static Object Load(string path)
        {
            RegisterViews();
            if (builders.ContainsKey(path)) return Built(path);
            int slash = path.IndexOf('/');
            switch (slash > 0 ? path.Substring(0, slash) : "")
            {
                case "Materials": return Placeholder(path, typeof(Material));
                case "Textures":
                case "Sprites": return Placeholder(path, typeof(Texture2D));
                case "AudioMixers": return Placeholder(path, typeof(Object).Assembly.GetType("UnityEngine.Audio.AudioMixer"));
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            RegisterViews();
            if (builders.ContainsKey(path))
            {
                Object obj = Built(path);
                if (obj is GameObject g && typeof(Component).IsAssignableFrom(typeof(T))) return (T)(object)g.GetComponent(typeof(T));
                return obj as T;
            }
            return (T)Placeholder(path, typeof(T));
        }

        /// <summary>Nothing is held apart from what the code references: the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        static Object Built(string path)
        {
            if (built.TryGetValue(path, out Object obj) && !ReferenceEquals(obj, null) && !obj.destroyed) return obj;
            Lifecycle.buildingPrefab++;
            try
            {
                obj = builders[path]();
            }
            finally
            {
                Lifecycle.buildingPrefab--;
            }
            built[path] = obj;
            return obj;
        }

        static Object Placeholder(string path, Type type)
        {
            if (type == null || type == typeof(Object) || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            string key = type.FullName + ":" + path;
            if (placeholders.TryGetValue(key, out Object obj)) return obj;
            obj = Blank(type, 0);
            if (obj == null) return null;
            obj.name = path.Substring(path.LastIndexOf('/') + 1);
            placeholders[key] = obj;
            return obj;
        }

        /// <summary>A blank object of the type: a 1x1 texture; a sprite made by the type's Create(texture, rect, pivot) over one;
        /// else what its constructor makes, taking no arguments or one blank engine object of another type (a shader for a material).</summary>
        static Object Blank(Type type, int depth)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (depth > 2 || type.IsAbstract) return null;
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1);
            MethodInfo create = type.GetMethod("Create", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(Texture2D), typeof(Rect), typeof(Vector2) }, null);
            if (create != null && type.IsAssignableFrom(create.ReturnType))
                return (Object)create.Invoke(null, new object[] { new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f) });
            if (type.GetConstructor(any, null, Type.EmptyTypes, null) != null) return (Object)Activator.CreateInstance(type, true);
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] ps = ctor.GetParameters();
                if (ps.Length != 1 || ps[0].ParameterType == type || !typeof(Object).IsAssignableFrom(ps[0].ParameterType)) continue;
                Object argument = Blank(ps[0].ParameterType, depth + 1);
                if (argument != null) return (Object)ctor.Invoke(new object[] { argument });
            }
            return null;
        }

        internal static void Clear()
        {
            builders.Clear();
            viewsRegistered = false;
            built.Clear();
            placeholders.Clear();
        }
    }

    /// <summary>A text file asset; the views build one with its text.</summary>
    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }

        public string text { get { return content; } }
        public override string ToString() { return content; }
    }
}
