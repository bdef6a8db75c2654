// Stand-in for the Unity engine: UnityEngine.Object (destroyed-object null semantics, Destroy, Instantiate, Find*ByType).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityStandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int s_NextInstanceID;
        int m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
        internal string m_Name = "";
        /// <summary>Set once the engine has really destroyed the object; it then compares equal to null.</summary>
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

        /// <summary>List.Remove by reference (Equals treats every destroyed object as null).</summary>
        internal static void RemoveReference<T>(List<T> list, T item) where T : Object
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- destruction ----

        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }

        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

        /// <summary>
        /// This stub marks the root of the target's hierarchy, whatever the target is. Unity acts
        /// only on root objects or components on them, and logs a warning for any other target.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- lookup ----

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            T best = null;
            foreach (var o in Engine.Registered(typeof(T), findObjectsInactive == FindObjectsInactive.Include))
                if (best == null || o.m_InstanceID < best.m_InstanceID) best = (T)o;
            return best;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.Registered(typeof(T), findObjectsInactive == FindObjectsInactive.Include)) list.Add((T)o);
            if (sortMode == FindObjectsSortMode.InstanceID) list.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            return list.ToArray();
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Instantiate((Object)original, parent, instantiateInWorldSpace);

        public static Object Instantiate(Object original) => Instantiate(original, null, true);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.m_GameObject;
            if (go == null)
            {
                var copy = original.CloneFields();
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = GameObject.CloneHierarchy(go, map);
            root.m_Name = go.m_Name + "(Clone)";
            foreach (var pair in map) if (pair.Value is Component c) c.RemapReferences(map);
            root.AttachClone();
            root.transform.SetParent(parent, false);
            if (instantiateInWorldSpace) root.transform.SetPositionAndRotation(go.transform.position, go.transform.rotation);
            root.SetActiveInternal(go.m_ActiveSelf);
            return map[original];
        }

        /// <summary>Memberwise copy with a fresh instance id; arrays and lists are copied, not shared.</summary>
        internal Object CloneFields()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
            copy.m_Destroyed = false;
            for (var type = GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(copy);
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                }
            return copy;
        }
    }
}
