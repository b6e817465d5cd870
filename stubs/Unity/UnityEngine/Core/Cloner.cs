// Stand-in for Unity's object copying behind Object.Instantiate: a GameObject hierarchy with its components' fields, or an asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Copies a hierarchy: each GameObject (name, tag, layer, active flag), its Transform values and its components. A
    /// component's instance fields (up its type chain) are copied as Unity's serialisation would: values and strings as they
    /// are; references to engine objects inside the copied hierarchy point at the copies, other engine objects are shared;
    /// arrays, lists, dictionaries, hash sets and [Serializable] classes are copied with their contents; a UnityEvent becomes a fresh
    /// event of the same type holding its persistent listeners only, their targets (or the engine objects their closures hold)
    /// pointed at the copies. Fields Unity does not copy keep what the
    /// new component's constructor gave them: in project classes the private fields without [SerializeField]; everywhere
    /// [NonSerialized] and readonly fields, delegates, plain classes not marked [Serializable] and other library objects.
    /// The engine stand-ins' own classes (namespaces UnityEngine*, TMPro) have all their fields copied, as their state is
    /// what Unity serialises for them. An asset (a Material, a texture) is a memberwise copy whose collections are copied too.
    /// </summary>
    internal static class Cloner
    {
        static readonly object Keep = new object();

        internal sealed class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new IdentityComparer());
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original, map);

            GameObject copy;
            Lifecycle.BeginDefer();
            try
            {
                var pairs = new List<KeyValuePair<Component, Component>>();
                copy = CopyTree(source, null, map, pairs);
                foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map, 0, false);
                copy.name = source.name + "(Clone)";
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, false);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null || worldPositionStays)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            finally
            {
                Lifecycle.EndDefer();
            }
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parentCopy, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            g.activeSelfFlag = source.activeSelfFlag;
            g.tag = source.tag;
            g.layer = source.layer;
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.CopyValuesFrom(source.transform);
            if (parentCopy != null) g.transform.SetParent(parentCopy, false);
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = g.AddComponentRaw(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in source.transform.children.ToArray())
                CopyTree(child.gameObject, g.transform, map, pairs);
            return g;
        }

        static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.instanceID = Object.NextInstanceID();
            copy.destroyed = false;
            map[original] = copy;
            CopyFields(original, copy, map, 0, true);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Copies the instance fields declared below Component/Object (or all, for a plain class) from one object to another;
        /// an asset's copy (a memberwise clone already) also gets its own copy of readonly collections.</summary>
        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth, bool asset)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || (f.IsInitOnly && !asset)) continue;
                    if (!asset && !standIn && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object value = CopyValue(f.GetValue(source), map, depth);
                    if (value != Keep) f.SetValue(target, value);
                }
            }
        }

        /// <summary>A listener's target: an engine object maps to its copy; a closure is copied with the objects it holds mapped.</summary>
        static object CopyTarget(object target, Dictionary<object, object> map, int depth)
        {
            if (target is Object engineObject) return map.TryGetValue(engineObject, out object mapped) ? mapped : engineObject;
            if (!target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false) || depth > 16) return target;
            if (map.TryGetValue(target, out object seen)) return seen;
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
            map[target] = copy;
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object v = f.GetValue(target);
                if (v != null) f.SetValue(copy, CopyTarget(v, map, depth + 1));
            }
            return copy;
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object engineObject) return map.TryGetValue(engineObject, out object mapped) ? mapped : engineObject;
            if (value is UnityEventBase unityEvent)
            {
                var copy = (UnityEventBase)Activator.CreateInstance(value.GetType(), true);
                foreach (Delegate d in unityEvent.persistent)
                    copy.AddPersistent(d.Target == null ? d : Delegate.CreateDelegate(d.GetType(), CopyTarget(d.Target, map, depth), d.Method));
                return copy;
            }
            if (value is Delegate) return Keep;
            Type type = value.GetType();
            if (type.IsValueType || value is string) return value;
            if (map.TryGetValue(value, out object seen)) return seen;
            if (depth > 16) return value;
            if (value is Array array)
            {
                if (array.Rank != 1) return value;
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(item == Keep ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    object c = CopyValue(item, map, depth + 1);
                    copy.Add(c == Keep ? null : c);
                }
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                var source = (IDictionary)value;
                object comparer = type.GetProperty("Comparer").GetValue(value);
                var copy = (IDictionary)Activator.CreateInstance(type, comparer);
                map[value] = copy;
                foreach (DictionaryEntry e in source)
                {
                    object v = CopyValue(e.Value, map, depth + 1);
                    copy[CopyValue(e.Key, map, depth + 1)] = v == Keep ? null : v;
                }
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object copy = Activator.CreateInstance(type, value, type.GetProperty("Comparer").GetValue(value));
                map[value] = copy;
                return copy;
            }
            if (type.Assembly == typeof(Object).Assembly)
            {
                if (!type.IsSerializable) return Keep;
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : FormatterServices.GetUninitializedObject(type);
                map[value] = copy;
                CopyFields(value, copy, map, depth + 1, false);
                return copy;
            }
            return Keep;
        }
    }
}
