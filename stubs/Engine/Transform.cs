// Stand-in for the engine's Transform and RectTransform: position and rotation relative to a parent, plus
// the parent/child hierarchy in sibling order. Kept 2D: world rotation adds up the parents' Euler angles
// and only the z angle turns child positions; there is no scale. A RectTransform's rect is its sizeDelta
// centred on its pivot.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalEulerAngles;

        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localEulerAngles
        {
            // Returns the stored angles unwrapped, so a spin past 360 reads as 400 or as a
            // negative value, while the engine gives angles in [0, 360).
            get { return m_LocalEulerAngles; }
            set { m_LocalEulerAngles = value; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(m_LocalEulerAngles); }
            set { m_LocalEulerAngles = value.eulerAngles; }
        }

        Vector3 WorldEuler => parentT == null ? m_LocalEulerAngles : parentT.WorldEuler + m_LocalEulerAngles;

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 e = WorldEuler;
                return new Vector3(Wrap(e.x), Wrap(e.y), Wrap(e.z));
            }
            set { m_LocalEulerAngles = parentT == null ? value : value - parentT.WorldEuler; }
        }

        public Vector3 position
        {
            get { return parentT == null ? m_LocalPosition : parentT.position + Turn(m_LocalPosition, parentT.WorldEuler.z); }
            set { m_LocalPosition = parentT == null ? value : Turn(value - parentT.position, -parentT.WorldEuler.z); }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, euler = WorldEuler;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                m_LocalEulerAngles = parent == null ? euler : euler - parent.WorldEuler;
            }
            if (gameObject.activeInHierarchy != wasActive)
                Engine.HierarchyActivityChanged(gameObject, !wasActive);
        }

        public void SetAsLastSibling()
        {
            // A root transform stays where it is here, where the engine would move it to the end
            // of the scene's root objects.
            if (parentT == null)
                return;
            parentT.children.Remove(this);
            parentT.children.Add(this);
        }

        // A direct child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        // Puts another transform (a RectTransform) in this one's place on the same GameObject.
        internal void ReplaceWith(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalEulerAngles = m_LocalEulerAngles;
            other.go = go;
            other.parentT = parentT;
            if (parentT != null)
                parentT.children[parentT.children.IndexOf(this)] = other;
            other.children.AddRange(children);
            foreach (Transform c in children)
                c.parentT = other;
            children.Clear();
            go.components[0] = other;
            destroyed = true;
        }

        static Vector3 Turn(Vector3 v, float degrees)
        {
            if (degrees % 360f == 0f)
                return v;
            double r = degrees * Math.PI / 180.0, cos = Math.Cos(r), sin = Math.Sin(r);
            return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
        }

        static float Wrap(float a)
        {
            a %= 360f;
            return a < 0f ? a + 360f : a;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Kept apart from localPosition, so setting anchoredPosition here does not move the
        /// transform as it does in the engine.
        /// </summary>
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta;

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Rect rect => new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y);
    }
}
