// Stand-in for the Unity engine: Transform (hierarchy, sibling order, local/world maths).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        // World cache; a dirty transform has only dirty descendants.
        bool m_Dirty = true, m_InverseValid;
        Matrix4x4 m_LocalToWorld, m_WorldToLocal;
        Quaternion m_WorldRotation;

        internal Transform() { }

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Parent = null;
            m_Children = new List<Transform>();
            m_Dirty = true;
        }

        /// <summary>Takes the place of the transform it replaces: parent, sibling index, children and local values.</summary>
        internal void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.FindIndex(x => ReferenceEquals(x, old))] = this;
            m_Children = old.m_Children;
            old.m_Children = new List<Transform>();
            foreach (var child in m_Children) child.m_Parent = this;
            MarkDirty();
        }

        void MarkDirty()
        {
            if (m_Dirty) return;
            m_Dirty = true;
            foreach (var child in m_Children) child.MarkDirty();
        }

        void Recalculate()
        {
            if (!m_Dirty) return;
            var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
            if (m_Parent == null)
            {
                m_LocalToWorld = local;
                m_WorldRotation = m_LocalRotation;
            }
            else
            {
                m_Parent.Recalculate();
                m_LocalToWorld = m_Parent.m_LocalToWorld * local;
                m_WorldRotation = Normalized(m_Parent.m_WorldRotation * m_LocalRotation);
            }
            m_InverseValid = false;
            m_Dirty = false;
        }

        static Quaternion Normalized(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-8f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        // ---- local and world values ----

        public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; MarkDirty(); } }
        public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; MarkDirty(); } }
        public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; MarkDirty(); } }

        public Vector3 localEulerAngles { get => ToEuler(m_LocalRotation); set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get { Recalculate(); return m_LocalToWorld.MultiplyPoint3x4(Vector3.zero); }
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get { Recalculate(); return m_WorldRotation; }
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => ToEuler(rotation); set => rotation = Quaternion.Euler(value); }

        /// <summary>
        /// This multiplies the scales along the parent chain axis by axis and ignores every
        /// rotation. Unity works lossyScale out from the world rotation-and-scale matrix, so the
        /// two differ under a rotated parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix { get { Recalculate(); return m_LocalToWorld; } }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Recalculate();
                if (!m_InverseValid) { m_WorldToLocal = m_LocalToWorld.inverse; m_InverseValid = true; }
                return m_WorldToLocal;
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            m_LocalPosition = localPosition;
            m_LocalRotation = localRotation;
            MarkDirty();
        }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        /// <summary>Euler angles in degrees (0..360) of a rotation applied Z, then X, then Y, as Unity reports them.</summary>
        static Vector3 ToEuler(Quaternion q)
        {
            q = Normalized(q);
            float sinX = 2f * (q.w * q.x - q.y * q.z); // -m12 of R = Ry * Rx * Rz
            float x, y, z;
            if (Math.Abs(sinX) > 0.99999f)
            {
                // Gimbal lock: Z folds into Y.
                x = (float)(Math.PI / 2) * Math.Sign(sinX);
                y = (float)Math.Atan2(Math.Sign(sinX) * 2f * (q.x * q.y - q.w * q.z), 1f - 2f * (q.y * q.y + q.z * q.z));
                z = 0f;
            }
            else
            {
                x = (float)Math.Asin(sinX);
                y = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                z = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
            }
            return new Vector3(Degrees(x), Degrees(y), Degrees(z));
        }

        static float Degrees(float radians)
        {
            float d = radians * (float)(180.0 / Math.PI) % 360f;
            return d < 0f ? d + 360f : d;
        }

        // ---- hierarchy ----

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError($"Cannot make '{name}' a child of its own descendant '{parent.name}'.");
                return;
            }
            Vector3 worldPosition = default, worldScale = default;
            Quaternion worldRotation = default;
            if (worldPositionStays) { worldPosition = position; worldRotation = rotation; worldScale = lossyScale; }
            if (m_Parent != null) RemoveReference(m_Parent.m_Children, this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            MarkDirty();
            if (worldPositionStays)
            {
                var parentScale = parent == null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            if (m_GameObject != null && !m_GameObject.m_BeingDestroyed) Engine.RefreshActive(this);
        }

        static float Divide(float a, float b) => b == 0f ? a : a / b;

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in t.m_Children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            // For a transform without a parent, this call does nothing in this stub. Unity instead
            // moves a root object to the given place among the scene's root objects.
            if (m_Parent == null) return;
            var siblings = m_Parent.m_Children;
            RemoveReference(siblings, this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
