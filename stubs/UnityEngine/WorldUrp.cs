// Stand-in for Unity (not Unity): the render pipeline (URP) settings, volumes and camera data as
// plain data holders. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum BlendMode { One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { AlphaTest = 2450, Transparent = 3000 }

    public struct ScriptableRenderContext { }

    public struct SphericalHarmonicsL2
    {
        float r, g, b;   // término constante de cada canal: lo único que se añade aquí
        public void AddAmbientLight(Color color) { r += color.r; g += color.g; b += color.b; }
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        static RenderPipelineAsset actual;
        /// <summary>
        /// Never null in this stub, because the first read builds a UniversalRenderPipelineAsset
        /// and keeps it; in Unity this gives null when no render pipeline asset is assigned.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => actual ? actual : actual = new Universal.UniversalRenderPipelineAsset();
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        // Lo que haría el pipeline al pintar un cuadro: avisa antes y después de cada cámara activa, por profundidad.
        internal static void RenderCameras()
        {
            var cams = new List<Camera>();
            foreach (var c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None)) if (c.isActiveAndEnabled) cams.Add(c);
            cams.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var c in cams)
            {
                // Both events fire back to back with a default context, and nothing is drawn
                // between them; URP passes its real context and renders the camera between the
                // two.
                beginCameraRendering?.Invoke(default, c);
                endCameraRendering?.Invoke(default, c);
            }
        }
    }

    public sealed class ProbeVolumeBakingSet : ScriptableObject
    {
        public IReadOnlyList<string> lightingScenarios { get; } = new List<string>();
    }

    public sealed class ProbeReferenceVolume
    {
        public static ProbeReferenceVolume instance { get; } = new ProbeReferenceVolume();
        public ProbeVolumeBakingSet currentBakingSet => null;   // no hay sondas horneadas
        public bool isInitialized => false;
        public string lightingScenario { get; set; } = "Default";
    }

    public class VolumeParameter<T>
    {
        internal VolumeParameter(T value) { this.value = value; }
        public T value { get; set; }
    }

    public abstract class VolumeComponent : ScriptableObject { }

    public sealed class VolumeProfile : ScriptableObject
    {
        internal List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    internal static class Marcador { }
}

namespace UnityEngine.Rendering.Universal
{
    public enum UpscalingFilterSelection { Auto = 0, Point = 2 }
    public enum AntialiasingMode { None = 0 }
    public enum AntialiasingQuality { High = 2 }
    public enum CameraOverrideOption { UsePipelineSettings = 2 }
    [Flags] public enum ScriptableRenderPassInput { None = 0, Depth = 1 }

    public sealed class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public VolumeParameter<float> threshold = new VolumeParameter<float>(0.9f);
        public VolumeParameter<float> scatter = new VolumeParameter<float>(0.7f);
    }
    public sealed class Vignette : VolumeComponent { public VolumeParameter<float> intensity = new VolumeParameter<float>(0f); }
    public sealed class FilmGrain : VolumeComponent { public VolumeParameter<float> intensity = new VolumeParameter<float>(0f); }
    public sealed class ChromaticAberration : VolumeComponent { public VolumeParameter<float> intensity = new VolumeParameter<float>(0f); }
    public sealed class ColorAdjustments : VolumeComponent { public VolumeParameter<float> postExposure = new VolumeParameter<float>(0f); }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        internal bool activo = true;
        public void SetActive(bool active) => activo = active;
    }

    public sealed class FullScreenPassRendererFeature : ScriptableRendererFeature
    {
        public ScriptableRenderPassInput requirements;
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        // la lista de renderers, privada como en URP (el juego la lee por reflexión)
        ScriptableRendererData[] m_RendererDataList = { new ScriptableRendererData() };
        public float renderScale { get; set; } = 1f;
        public float shadowDistance { get; set; } = 50f;
        public int msaaSampleCount { get; set; } = 1;
        public UpscalingFilterSelection upscalingFilter { get; set; }
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        internal int renderer;
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
        public bool dithering { get; set; }
        public bool renderShadows { get; set; } = true;
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public bool stopNaN { get; set; }
        public LayerMask volumeLayerMask { get; set; } = 1;
        public void SetRenderer(int index) => renderer = index;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var d = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            return d ? d : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
