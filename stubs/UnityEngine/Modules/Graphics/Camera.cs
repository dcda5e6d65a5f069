// Stand-in for the Unity engine: Camera (projection math from its transform), Light, Graphics (blits kept, draws no-op), RenderSettings, ParticleSystem.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    /// <summary>Maps between world, screen and viewport through a perspective or orthographic projection.</summary>
    public class Camera : Behaviour
    {
        private float? m_Aspect;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public int pixelWidth => targetTexture != null ? targetTexture.width : Math.Max(1, (int)(Screen.width * rect.width));
        public int pixelHeight => targetTexture != null ? targetTexture.height : Math.Max(1, (int)(Screen.height * rect.height));
        /// <summary>
        /// Always placed at the origin in this stub. In Unity the pixel rect is offset by rect.x
        /// and rect.y times the screen size, and WorldToScreenPoint below adds no such offset here.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);
        public float aspect { get => m_Aspect ?? (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = null;

        private static readonly List<Camera> s_Enabled = new List<Camera>();
        private void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        private void OnDisable() => s_Enabled.Remove(this);
        public static Camera[] allCameras => s_Enabled.FindAll(c => c && c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Array.Find(allCameras, c => c.CompareTag("MainCamera"));
        /// <summary>
        /// Always null in this stub. In Unity it is the camera that is rendering at that moment,
        /// such as inside a render callback, and null otherwise.
        /// </summary>
        public static Camera current => null;

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 projectionMatrix
        {
            get => orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
        }
        public Matrix4x4 cullingMatrix => projectionMatrix * worldToCameraMatrix;

        // Camera space here: x right, y up, z forward (distance in front of the camera).
        private Vector3 ToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        private Vector3 FromCamera(Vector3 local) => transform.position + transform.rotation * local;
        private float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = ToCamera(position);
            float x, y;
            if (orthographic) { x = c.x / (orthographicSize * aspect); y = c.y / orthographicSize; }
            else
            {
                float z = Mathf.Abs(c.z) < 1e-6f ? 1e-6f : c.z;
                x = c.x / (z * TanHalf * aspect); y = c.y / (z * TanHalf);
            }
            return new Vector3((x + 1) * 0.5f, (y + 1) * 0.5f, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float x = position.x * 2 - 1, y = position.y * 2 - 1;
            var c = orthographic
                ? new Vector3(x * orthographicSize * aspect, y * orthographicSize, position.z)
                : new Vector3(x * position.z * TanHalf * aspect, y * position.z * TanHalf, position.z);
            return FromCamera(c);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        /// <summary>From the near plane through the point: along the view for orthographic, from the eye for perspective.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var dir = orthographic ? transform.rotation * Vector3.forward : (ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position).normalized;
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector2 position) => ScreenPointToRay((Vector3)position);

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; targetTexture = other.targetTexture; rect = other.rect; m_Aspect = other.m_Aspect;
            if (transform != null && other.transform != null) { transform.position = other.transform.position; transform.rotation = other.transform.rotation; }
        }
        /// <summary>Nothing is drawn here.</summary>
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class Graphics
    {
        /// <summary>
        /// The draw calls record nothing in this stub. In Unity, DrawMesh and DrawMeshInstanced
        /// queue the mesh for rendering in that frame, and DrawMeshNow draws at once.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }
        /// <summary>Copies the source into the target scaled to fit (a null target is the screen: nothing); a material's shader isn't run.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            if (!dest.IsCreated()) dest.Create();
            dest.CopyFrom(source);
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => Blit(source, dest);
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color subtractiveShadowColor { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    /// <summary>A particle system's play state and the module values set on it; no particles are simulated.</summary>
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            // serialized as the engine does (m_Mode, m_ConstantMin...), so an asset can give a curve
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            [SerializeField] AnimationCurve m_CurveMin, m_CurveMax;
            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier;
                    default: return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            internal ParticleSystem m_System;
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public float simulationSpeed { get => m_System.m_SimulationSpeed; set => m_System.m_SimulationSpeed = value; }
            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_System;
            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        public struct ShapeModule
        {
            internal ParticleSystem m_System;
            public bool enabled { get => m_System.m_ShapeEnabled; set => m_System.m_ShapeEnabled = value; }
            public float radius { get => m_System.m_Radius; set => m_System.m_Radius = value; }
        }

        internal float m_Duration = 5f, m_SimulationSpeed = 1f, m_Radius = 1f;
        internal bool m_Loop = true, m_EmissionEnabled = true, m_ShapeEnabled = true;
        internal int m_MaxParticles = 1000;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_RateOverTime = 10f;
        private bool m_Playing, m_Paused;

        public MainModule main => new MainModule { m_System = this };
        public EmissionModule emission => new EmissionModule { m_System = this };
        public ShapeModule shape => new ShapeModule { m_System = this };
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing;
        public bool isEmitting => isPlaying && m_EmissionEnabled;
        /// <summary>
        /// Always zero here, because nothing is emitted or simulated. In Unity this is the number
        /// of live particles.
        /// </summary>
        public int particleCount => 0;
        public float time { get; set; }

        private IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Tree(withChildren)) { p.m_Playing = true; p.m_Paused = false; } }
        public void Pause(bool withChildren = true) { foreach (var p in Tree(withChildren)) if (p.m_Playing) p.m_Paused = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Tree(withChildren)) { p.m_Playing = false; p.m_Paused = false; p.time = 0; } }
        /// <summary>
        /// Clear and Emit do nothing in this stub. In Unity, Clear removes the live particles and
        /// Emit spawns count of them at once.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Only time moves here: restart sets it to t, and otherwise t is added, so time 2 with
        /// Simulate(0.5, restart: false) gives 2.5. Unity also advances the particles and leaves
        /// the system paused, while the play state is not touched here.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true) => time = restart ? t : time + t;
        public void Emit(int count) { }
    }
}
