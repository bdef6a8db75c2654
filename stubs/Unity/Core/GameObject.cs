// Stand-in for the Unity engine: GameObject (components, active state, tags, primitives).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_ActiveInHierarchy, m_DontDestroyOnLoad, m_BeingDestroyed;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            m_Name = name;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            m_ActiveInHierarchy = true;
            Engine.Register(this);
            Engine.Register(m_Transform);
            m_Transform.OnEngineAttach();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy;
        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in its
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false. Unity also logs
        /// an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf != value) SetActiveInternal(value);
        }

        internal void SetActiveInternal(bool value)
        {
            m_ActiveSelf = value;
            Engine.RefreshActive(m_Transform);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            PrimitiveFactory.Build(go, type);
            return go;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError($"AddComponent failed: {componentType} on {m_Name}");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            var info = Engine.Info(componentType);
            if (info.DisallowMultiple != null && GetComponent(info.DisallowMultiple) != null)
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {m_Name} because it already has one.");
                return null;
            }
            foreach (var required in info.Required)
                if (GetComponent(required) == null && !required.IsAbstract) AddComponent(required);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.Register(c);
            c.OnEngineAttach();
            if (c is MonoBehaviour mb)
            {
                mb.m_Info = info;
                Engine.AddBehaviour(mb);
                if (m_ActiveInHierarchy) mb.Refresh();
            }
            return c;
        }

        /// <summary>Swaps the Transform for a subclass (RectTransform), keeping its place in the hierarchy and local values.</summary>
        Transform ReplaceTransform(Type type)
        {
            var old = m_Transform;
            if (old.GetType() == type) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.TakeOver(old);
            m_Components[0] = m_Transform = t;
            old.OnEngineDetach();
            old.m_Destroyed = true;
            Engine.Unregister(old);
            Engine.Register(t);
            t.OnEngineAttach();
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(m_Transform, includeInactive);

        static T InChildren<T>(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy) return default;
            foreach (var c in t.m_GameObject.m_Components) if (c is T found) return found;
            foreach (var child in t.m_Children)
            {
                var found = InChildren<T>(child, includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            AllInChildren(m_Transform, includeInactive, results);
        }

        static void AllInChildren<T>(Transform t, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy) return;
            foreach (var c in t.m_GameObject.m_Components) if (c is T found) results.Add(found);
            foreach (var child in t.m_Children) AllInChildren(child, includeInactive, results);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.m_ActiveInHierarchy) continue;
                foreach (var c in t.m_GameObject.m_Components) if (c is T found) return found;
            }
            return default;
        }

        // ---- Instantiate support ----

        /// <summary>Copies src and its children, components cloned field by field, nothing attached or awake yet.</summary>
        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.CloneFields();
            go.m_Components = new List<Component>();
            go.m_ActiveInHierarchy = go.m_DontDestroyOnLoad = go.m_BeingDestroyed = false;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                var copy = (Component)c.CloneFields();
                copy.ResetForClone(go);
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            go.m_Transform = (Transform)go.m_Components[0];
            foreach (var child in src.m_Transform.m_Children)
            {
                var childGo = CloneHierarchy(child.m_GameObject, map);
                childGo.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childGo.m_Transform);
            }
            return go;
        }

        /// <summary>Registers a cloned hierarchy with the engine (it is activated by its caller).</summary>
        internal void AttachClone()
        {
            Engine.Register(this);
            foreach (var c in m_Components)
            {
                Engine.Register(c);
                c.OnEngineAttach();
                if (c is MonoBehaviour mb) Engine.AddBehaviour(mb);
            }
            foreach (var child in m_Transform.m_Children) child.m_GameObject.AttachClone();
        }
    }
}
