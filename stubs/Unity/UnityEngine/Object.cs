// Stand-in for UnityEngine.Object: the base of every engine object (name, identity, destroyed state), with Instantiate, Destroy and the object searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceID = 1;
        internal int instanceID = NextInstanceID();
        internal bool destroyed;
        string objectName = "";

        internal static int NextInstanceID() { return nextInstanceID++; }

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

        public override int GetHashCode() { return instanceID; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        /// <summary>A copy of a GameObject's hierarchy (or of the one holding a component), or of a plain asset; the copy's scripts get Awake/OnEnable now if it is active.</summary>
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        /// <summary>Destroys the object at the end of the current frame (OnDisable/OnDestroy then); afterwards it compares equal to null.</summary>
        public static void Destroy(Object obj) { Lifecycle.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { Lifecycle.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { Lifecycle.KeepOnLoad(target); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return Lifecycle.FindObjects(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Lifecycle.FindObjects(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return Lifecycle.FindObjects(type).ToArray(); }
    }
}
