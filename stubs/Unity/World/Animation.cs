// Stand-in for the Unity engine: Animator and its controller parameters. No controller asset is ever loaded,
// so parameters are empty; values set on the animator are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object
    {
        internal AnimatorControllerParameter[] m_Parameters = Array.Empty<AnimatorControllerParameter>();

        protected RuntimeAnimatorController() { }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }

        public AnimatorControllerParameter[] parameters =>
            runtimeAnimatorController != null ? (AnimatorControllerParameter[])runtimeAnimatorController.m_Parameters.Clone() : Array.Empty<AnimatorControllerParameter>();

        /// <summary>A stable 32-bit hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetBool(int id, bool value) => m_Bools[id] = value;

        /// <summary>Moves the value toward the target, taking about dampTime to get most of the way.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            m_Floats.TryGetValue(id, out float current);
            m_Floats[id] = dampTime > 0f && deltaTime >= 0f ? Mathf.Lerp(current, value, deltaTime / (dampTime + deltaTime)) : value;
        }
    }
}
