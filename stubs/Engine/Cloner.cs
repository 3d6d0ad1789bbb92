// Stand-in for the engine's Instantiate copying: copies a GameObject hierarchy (or the one a component is
// on). Each component is created anew (so field initialisers run), then its serialized fields (public or
// [SerializeField], not readonly or [NonSerialized]) are copied: references into the copied hierarchy are
// redirected to the copies, other Objects are shared, arrays/List<T> and [Serializable] classes and structs
// are copied; fields of other types keep the new instance's own value. Awake/OnEnable run on the active
// copies once everything is copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;

        sealed class ByReference : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);

            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components can be copied here. The engine's Instantiate also
            // copies other Objects, such as a ScriptableObject.
            if (src == null)
                throw new NotSupportedException("Only GameObjects and components can be instantiated here.");

            var map = new Dictionary<Object, Object>(new ByReference());
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = null;
            Engine.BeginDefer();
            try
            {
                copy = CopyTree(src, map, pairs);
                foreach (var p in pairs)
                    CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
                copy.name = src.name + "(Clone)";
                if (parent == null)
                {
                    copy.transform.position = src.transform.position;
                    copy.transform.eulerAngles = src.transform.eulerAngles;
                }
                else
                {
                    copy.transform.SetParent(parent, false);
                }
            }
            finally
            {
                Engine.EndDefer(copy);
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            dst.tag = src.tag;
            dst.activeSelfField = src.activeSelfField;
            map[src] = dst;
            map[src.transform] = dst.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map, pairs);
                cc.transform.parentT = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        // Copies the serialized fields declared on type and its bases (below Component for components).
        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !Supported(f.FieldType))
                        continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                        continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, depth));
                }
        }

        static bool IsSerializable(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);

        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // Jagged arrays and lists of lists pass this check and are copied here. The engine
            // does not serialize nested containers, so in its copy such a field keeps the new
            // instance's own value.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Supported(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
                return false;
            return t.IsValueType && IsEngineType(t) || IsSerializable(t);
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null here. For a field of a [Serializable] class type, the
            // engine's copy holds a new instance instead, since its serializer keeps no null for
            // such classes.
            if (v == null)
                return null;
            if (v is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && IsEngineType(t))
                return v;
            if (v is Array array)
            {
                Array a = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    a.SetValue(Copy(array.GetValue(i), map, depth), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                    list.Add(Copy(item, map, depth));
                return list;
            }
            if (!IsSerializable(t))
                return v;
            if (t.IsValueType)
            {
                // v is already a boxed copy: redirect the references inside it.
                CopyFields(v, v, t, map, depth + 1);
                return v;
            }
            if (depth >= MaxDepth)
                return null;
            object copy;
            try
            {
                copy = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                copy = FormatterServices.GetUninitializedObject(t);
            }
            CopyFields(v, copy, t, map, depth + 1);
            return copy;
        }
    }
}
