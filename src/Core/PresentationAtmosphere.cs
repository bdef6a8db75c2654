/*
 * Builds a night-time look for an environment: the static Apply creates a child object with this
 * component, sets a sky material as the global skybox when the shader loads, and adds a global
 * post-processing volume with a profile made at runtime. It also turns on post-processing and SMAA
 * for one camera under the environment. OnDestroy frees the material and profile that Apply
 * stored.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MurderMystery.Core
{
    public sealed class PresentationAtmosphere : MonoBehaviour
    {
        private Material _sky;
        private VolumeProfile _profile;

        /// <summary>
        /// Each call adds another host, so repeated calls stack global volumes and the last sky
        /// wins.
        /// </summary>
        public static void Apply(Transform environment, string key, Light moon)
        {
            var host = new GameObject("PresentationAtmosphere");
            host.transform.SetParent(environment, false);
            var atmosphere = host.AddComponent<PresentationAtmosphere>();
            var shader = Resources.Load<Shader>("Presentation/Shaders/MidnightSky");
            // If the shader is missing, the current skybox stays, but the volume and camera setup
            // still run.
            if (shader != null)
            {
                atmosphere._sky = new Material(shader)
                {
                    name = "Midnight_" + key
                };
                var warmth = key == "desert_excavation"
                    ? new Color(0.20f, 0.125f, 0.11f)
                    : new Color(0.07f, 0.12f, 0.20f);
                atmosphere._sky.SetColor("_Horizon", warmth);
                // Negating the light's forward vector points from the scene toward the moon; with
                // no moon, the sky uses straight up.
                atmosphere._sky.SetVector("_MoonDirection", moon == null
                    ? Vector3.up
                    : -moon.transform.forward);
                RenderSettings.skybox = atmosphere._sky;
            }
            atmosphere._profile = ScriptableObject.CreateInstance<VolumeProfile>();
            var tone = atmosphere._profile.Add<Tonemapping>(true);
            tone.mode.Override(TonemappingMode.ACES);
            var grade = atmosphere._profile.Add<ColorAdjustments>(true);
            grade.postExposure.Override(0.48f);
            grade.contrast.Override(1f);
            grade.saturation.Override(3f);
            var bloom = atmosphere._profile.Add<Bloom>(true);
            bloom.threshold.Override(1.25f);
            bloom.intensity.Override(0.08f);
            bloom.scatter.Override(0.55f);
            var vignette = atmosphere._profile.Add<Vignette>(true);
            vignette.intensity.Override(0.075f);
            vignette.smoothness.Override(0.48f);
            var volume = host.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 10f;
            volume.sharedProfile = atmosphere._profile;
            // Only the first active camera found depth-first, environment itself included, gets
            // these settings.
            var camera = environment.GetComponentInChildren<Camera>();
            if (camera != null)
            {
                var data = camera.GetUniversalAdditionalCameraData();
                data.renderPostProcessing = true;
                data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                data.antialiasingQuality = AntialiasingQuality.High;
            }
        }

        private void OnDestroy()
        {
            if (_sky != null)
            {
                // The skybox is cleared only if it is still this material, so a later replacement
                // is kept.
                if (RenderSettings.skybox == _sky)
                    RenderSettings.skybox = null;
                Destroy(_sky);
            }
            if (_profile != null)
            {
                // Each override added to the profile is its own ScriptableObject, so each is
                // destroyed separately.
                foreach (var c in _profile.components)
                    Destroy(c);
                Destroy(_profile);
            }
        }
    }
}
