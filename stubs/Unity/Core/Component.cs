// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (messages, enable state, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        /// <summary>Called right after the component is attached to its GameObject (before Awake).</summary>
        internal virtual void OnEngineAttach() { }

        /// <summary>Called when the component is destroyed (or replaced, for a Transform).</summary>
        internal virtual void OnEngineDetach() { }

        internal virtual void ResetForClone(GameObject owner) => m_GameObject = owner;

        /// <summary>After Instantiate: points fields that referenced the original hierarchy at its copy.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            // Every instance field of an Object type is remapped, private ones included, where
            // Unity's Instantiate remaps only serialized fields.
            for (var type = GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(this) is Object o && map.TryGetValue(o, out var copy))
                        f.SetValue(this, copy);
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject != null) mb.Refresh();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.m_ActiveInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal Engine.TypeInfo m_Info;
        /// <summary>Awake ran; OnEnable delivered (and no OnDisable since); Start ran; waiting for Start.</summary>
        internal bool m_Awoken, m_EnableCalled, m_Started, m_PendingStart;
        internal List<Coroutine> m_Coroutines;

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            m_Awoken = m_EnableCalled = m_Started = m_PendingStart = false;
            m_Coroutines = null;
        }

        /// <summary>Delivers Awake / OnEnable / OnDisable as the active and enabled state now require.</summary>
        internal void Refresh()
        {
            if (m_Destroyed || m_GameObject == null) return;
            if (m_GameObject.m_ActiveInHierarchy && !m_Awoken)
            {
                m_Awoken = true;
                Engine.Call(this, m_Info.Awake);
                if (m_Destroyed) return;
            }
            bool want = m_Awoken && m_Enabled && m_GameObject.m_ActiveInHierarchy;
            if (want && !m_EnableCalled)
            {
                m_EnableCalled = true;
                if (!m_Started && !m_PendingStart)
                {
                    m_PendingStart = true;
                    Engine.s_PendingStart.Add(this);
                }
                Engine.Call(this, m_Info.OnEnable);
            }
            else if (!want && m_EnableCalled)
            {
                m_EnableCalled = false;
                Engine.Call(this, m_Info.OnDisable);
            }
            if (!m_GameObject.m_ActiveInHierarchy) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            (m_Coroutines ??= new List<Coroutine>()).Add(co);
            Engine.StartCoroutine(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null || routine.m_Owner != this) return;
            routine.m_Done = true;
            m_Coroutines?.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (var co in m_Coroutines) co.m_Done = true;
            m_Coroutines.Clear();
        }
    }
}
