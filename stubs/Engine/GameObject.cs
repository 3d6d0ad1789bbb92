// Stand-in for the engine's GameObject: a named, tagged node that owns a Transform and components, can be
// switched active/inactive (running OnEnable/OnDisable below it) and can be searched for by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        internal bool pendingDestroy;

        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag only compares strings; Unity
        /// rejects tags that are not defined in the project's tag list, both when a tag is set and
        /// in CompareTag.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform))
                    AddComponent(t);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfField;

        // Active itself and under active parents; assets (prefabs) are never active in the scene.
        public bool activeInHierarchy => activeSelfField && !isAsset && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        // Active itself and under active parents, whether or not it is an asset.
        internal bool ActiveChain => activeSelfField && (transform.parentT == null || transform.parentT.gameObject.ActiveChain);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (value == activeSelfField)
                return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (activeInHierarchy != was)
                Engine.HierarchyActivityChanged(this, !was);
        }

        internal GameObject Root()
        {
            Transform t = transform;
            while (t.parentT != null)
                t = t.parentT;
            return t.gameObject;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
                Engine.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                    transform.ReplaceWith(new RectTransform());
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.type != null && GetComponent(req.type) == null)
                    AddComponent(req.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb)
                Engine.Activate(new List<MonoBehaviour> { mb });
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        // Depth-first, parents before children, children in sibling order.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.ActiveChain)
                return;
            foreach (Component c in go.components)
                if (!c.destroyed && c is T t)
                    list.Add(t);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, includeInactive, list);
        }

        // The first active scene object with this name, in hierarchy order.
        public static GameObject Find(string name)
        {
            // The name is compared whole, so a path such as "Parent/Child" finds nothing unless an
            // object has that exact name; Unity's Find follows such a path down the hierarchy.
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy && go.name == name)
                    return go;
            return null;
        }
    }
}
