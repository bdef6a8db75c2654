// Stand-in for the Unity engine: UnityEngine.Rendering.Universal (URP camera/light data, pipeline asset,
// post-processing volume components). Settings are kept; nothing is rendered.

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2, TemporalAntiAliasing = 3 }

    public enum AntialiasingQuality { Low = 0, Medium = 1, High = 2 }

    public enum CameraOverrideOption { Off = 0, On = 1, UsePipelineSettings = 2 }

    public enum TonemappingMode { None = 0, Neutral = 1, ACES = 2 }

    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        int m_RendererIndex = -1;

        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;

        public void SetRenderer(int index) => m_RendererIndex = index;
    }

    public class UniversalAdditionalLightData : MonoBehaviour
    {
        public bool usePipelineSettings { get; set; } = true;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            if (!camera.gameObject.TryGetComponent(out UniversalAdditionalCameraData data))
                data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }

    public static class LightExtensions
    {
        public static UniversalAdditionalLightData GetUniversalAdditionalLightData(this Light light)
        {
            if (!light.gameObject.TryGetComponent(out UniversalAdditionalLightData data))
                data = light.gameObject.AddComponent<UniversalAdditionalLightData>();
            return data;
        }
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 4;
    }

    public sealed class UniversalRenderPipeline : RenderPipeline
    {
        UniversalRenderPipeline() { }

        /// <summary>
        /// Here SubmitRenderRequest drops this request and leaves destination unchanged; in URP the
        /// camera renders into destination.
        /// </summary>
        public class SingleCameraRequest
        {
            public RenderTexture destination;
        }
    }
}

namespace UnityEngine.Rendering.Universal.Internal
{
    /// <summary>src imports this namespace without using anything from it; this keeps the namespace in existence.</summary>
    internal static class NamespaceMarker { }
}
