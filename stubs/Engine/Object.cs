// Stand-in for the engine's Object: the base of everything the engine owns (name, identity, destroyed-is-null
// comparisons, Instantiate, deferred Destroy, DontDestroyOnLoad and the FindObject(s)OfType searches).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;

        readonly int m_Id = --s_NextId;
        string m_Name = "";

        internal bool destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }


        public override int GetHashCode() => m_Id;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object compares equal to null, like the engine's.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent);

        // The object goes at the end of the frame in which t seconds (scaled time) have passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.Root().keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in Find<T>())
                return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(Find<T>()).ToArray();

        // Active scene objects (and their components) in hierarchy order.
        static IEnumerable<T> Find<T>() where T : Object
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (go is T t)
                    yield return t;
                foreach (Component c in go.components.ToArray())
                    if (c is T tc && !c.destroyed)
                        yield return tc;
            }
        }
    }
}
