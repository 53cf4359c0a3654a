// Stand-in for the Unity engine's Transform: the hierarchy (parent, children, Find) and local/world
// position, rotation and scale with the plain parent-to-child maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform value) { SetParent(value, true); }
        public void SetParent(Transform value, bool worldPositionStays)
        {
            if (value == m_Parent) return;
            for (Transform p = value; p != null; p = p.m_Parent) if (p == this) return;
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 wp = position;
            if (m_Parent != null) m_Parent.m_Children.Remove(this); else Engine.RemoveRoot(go);
            m_Parent = value;
            if (value != null) value.m_Children.Add(this); else Engine.AddRoot(go);
            if (worldPositionStays) position = wp;
            bool now = go.activeInHierarchy;
            if (!was && now) Engine.Activate(go);
            else if (was && !now) Engine.Deactivate(go);
        }

        internal List<Transform> Children() { return new List<Transform>(m_Children); }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }
        public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }
        public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_Children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }

        public Vector3 lossyScale
        {
            get { Vector3 s = localScale; return m_Parent == null ? s : Vector3.Scale(m_Parent.lossyScale, s); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0f ? 0f : local.x / s.x, s.y == 0f ? 0f : local.y / s.y, s.z == 0f ? 0f : local.z / s.z);
        }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }

        public new T GetComponentInChildren<T>()
        {
            if (!gameObject.activeInHierarchy && gameObject.m_Live) return default(T);
            T c = gameObject.GetComponent<T>();
            if (c != null) return c;
            foreach (Transform child in m_Children)
            {
                if (!child.gameObject.m_ActiveSelf) continue;
                T found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }
        public new T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !gameObject.m_ActiveSelf) return;
            list.AddRange(gameObject.GetComponents<T>());
            foreach (Transform child in m_Children) child.Collect(list, includeInactive);
        }
    }
}
