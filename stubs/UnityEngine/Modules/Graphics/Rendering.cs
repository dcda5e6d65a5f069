// Stand-in for the Unity engine: UnityEngine.Rendering and the Universal Render Pipeline types the code touches (state kept, nothing rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        /// <summary>The project's pipeline: a URP asset with one renderer unless set otherwise.</summary>
        public static RenderPipelineAsset renderPipelineAsset { get; set; } = ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
        public static RenderPipelineAsset defaultRenderPipeline { get => renderPipelineAsset; set => renderPipelineAsset = value; }
        /// <summary>
        /// Always the asset held by renderPipelineAsset in this stub, unlike Unity, where a
        /// pipeline asset set on the active quality level takes precedence over the default one.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset;
    }

    /// <summary>Holds its overrides; TryGet finds one by type.</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
        public bool Has<T>() where T : VolumeComponent => TryGet<T>(out _);
        /// <summary>
        /// The overrides argument is ignored and a second component of the same type is simply
        /// added, unlike Unity, which sets every parameter's override when overrides is true and
        /// throws if the profile already holds that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = ScriptableObject.CreateInstance<T>();
            components.Add(c);
            return c;
        }
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;
        public VolumeParameter(T value = default, bool overrideState = false) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
    }
    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    public class ClampedFloatParameter : FloatParameter { public float min, max; public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; } }

    /// <summary>A post-process volume: its profile and blend weight are kept.</summary>
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public float blendDistance;
        public VolumeProfile sharedProfile;
        private VolumeProfile m_Profile;
        public VolumeProfile profile
        {
            get
            {
                if (m_Profile == null && sharedProfile != null)
                {
                    m_Profile = Instantiate(sharedProfile);
                    m_Profile.components = new List<VolumeComponent>(sharedProfile.components.ConvertAll(c => Instantiate(c)));
                }
                return m_Profile ?? sharedProfile;
            }
            set { m_Profile = value; }
        }
        public bool HasInstantiatedProfile() => m_Profile != null;
    }

    public struct AsyncGPUReadbackRequest
    {
        private bool m_Started;
        internal static AsyncGPUReadbackRequest Finished() => new AsyncGPUReadbackRequest { m_Started = true };
        /// <summary>Nothing runs on a GPU here, so a request is complete at once.</summary>
        public bool done => true;
        public bool hasError => !m_Started;
        public void WaitForCompletion() { }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>Copies the buffer's kept data into the array at once.</summary>
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref Unity.Collections.NativeArray<T> output, ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null) where T : struct
        {
            var data = new T[output.Length];
            src.GetData(data);
            output.CopyFrom(data);
            var r = AsyncGPUReadbackRequest.Finished();
            // The callback runs before this method returns, unlike Unity, which calls it once the
            // readback completes on a later frame.
            callback?.Invoke(r);
            return r;
        }
    }

    public static class DebugUI { }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum UpscalingFilterSelection { Auto, Linear, Point, FSR, STP }
    public enum CameraRenderType { Base, Overlay }
    public enum ShadowResolution { _256 = 256, _512 = 512, _1024 = 1024, _2048 = 2048, _4096 = 4096 }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] private bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
        public virtual void Create() { }
    }

    public class ScriptableRendererData : ScriptableObject
    {
        [SerializeField] private List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();
        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] private ScriptableRendererData[] m_RendererDataList = { ScriptableObject.CreateInstance<ScriptableRendererData>() };
        public float shadowDistance { get; set; } = 50f;
        public float renderScale { get; set; } = 1f;
        public UpscalingFilterSelection upscalingFilter { get; set; }
        public int msaaSampleCount { get; set; } = 1;
        public bool supportsHDR { get; set; } = true;
        public ScriptableRendererData rendererData => m_RendererDataList.Length > 0 ? m_RendererDataList[0] : null;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public CameraRenderType renderType { get; set; }
        public bool renderPostProcessing { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var d = camera.GetComponent<UniversalAdditionalCameraData>();
            return d != null ? d : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public sealed class MotionBlur : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f); }
    public sealed class DepthOfField : VolumeComponent { public FloatParameter focusDistance = new FloatParameter(10f); }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    internal static class UniversalExperimentalModule { }

    /// <summary>A renderer feature that draws chosen layers again in a pass of its own (nothing drawn here).</summary>
    public class RenderObjects : UnityEngine.Rendering.Universal.ScriptableRendererFeature { }
}
namespace UnityEngine.Rendering.RenderGraphModule
{
    internal static class RenderGraphModule { }
}
namespace UnityEngine.Rendering.PostProcessing
{
    internal static class PostProcessingModule { }
}
