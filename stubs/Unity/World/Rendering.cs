// Stand-in for the Unity engine: UnityEngine.Rendering (pipeline assets and requests, camera rendering events,
// volumes and their parameters, rendering enums). Settings are kept; no pipeline renders.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5,
        OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public struct ScriptableRenderContext { }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public abstract class RenderPipeline
    {
        /// <summary>Nothing is rendered; the request is dropped.</summary>
        public static void SubmitRenderRequest<RequestData>(Camera camera, RequestData data) { }
    }

    /// <summary>The events exist for subscribers; no camera renders here, so they are never raised.</summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }

    public sealed class GraphicsSettings : Object
    {
        GraphicsSettings() { }

        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T) throw new InvalidOperationException("Component already exists in the volume");
            // Unlike Unity, which also names the new component after its type and hides it in the
            // inspector and hierarchy, this stub only creates it, sets its overrides and adds it
            // to the list.
            var component = CreateInstance<T>();
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        internal void SetAllOverridesTo(bool state)
        {
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.GetValue(this) is VolumeParameter parameter) parameter.overrideState = state;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public void Override(T x)
        {
            overrideState = true;
            m_Value = x;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) => this.min = min;
    }

    /// <summary>
    /// min and max are only stored: unlike Unity, which clamps values assigned through the
    /// parameter's value property, nothing here clamps, and the constructor and Override keep any
    /// value as given.
    /// </summary>
    public class ClampedFloatParameter : FloatParameter
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }
    }
}
