/*
 * Sets the sun, ambient lighting, fog, weather shader globals and extra post-processing from a
 * weighted blend of environment configurations, sampled at the current hour. OnLoad creates the
 * environment root, starts the blend with the module config's default entry at weight 1, and
 * subscribes to graphic settings that switch fog, depth of field, motion blur and post-processing;
 * OnUnload unsubscribes and destroys the root. Each update divides every weight by the total, sums
 * the configs' curves and gradients scaled by those shares, and writes the results to the sun
 * light, MapLightingModule, RenderSettings and global shader properties. Volumes and camera
 * particles for a config are created the first time it has positive weight, then switched on or
 * off as its weight changes.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using ProjectSchoolNs.LightingNs;

namespace ProjectSchoolNs.EnvironmentNs
{
    public class EnvironmentModule : FrameworkNs.Module<EnvironmentModule>, IUpdatable
    {
        /// <summary>
        /// Property ID of the global "ShadowIntensity" shader float, written by the ShadowIntnsity
        /// setter.
        /// </summary>
        private static readonly int ShadowIntensity = Shader.PropertyToID("ShadowIntensity");
        EnvironmentModuleConfig environmentModuleConfig;
        public bool isDebug;

        private float shadowIntnsity;

        public float ShadowIntnsity
        {
            get => shadowIntnsity;
            set
            {
                // Each assignment through the property also pushes the value to the shader global,
                // so OnLoad assigns the property rather than the field.
                shadowIntnsity = value;
                Shader.SetGlobalFloat(ShadowIntensity, shadowIntnsity);
            }
        }

        public EnvironmentRoot environmentRoot;

        /// <summary>
        /// Raw weight per environment config. Weights need not add up to 1, because Update divides
        /// each by their sum. An entry at 0 or below adds nothing to the blend and has its volume
        /// and particle switched off.
        /// </summary>
        public Dictionary<EnvironmentConfig, float> config;

        /// <summary>
        /// One global Volume and one particle instance per config, created on demand in Update and
        /// kept after the config's weight drops or the config is removed, so they are reused if it
        /// returns.
        /// </summary>
        public Dictionary<EnvironmentConfig, Volume> VolumeDic;
        public Dictionary<EnvironmentConfig, CameraBaseParticle> CameraBaseParticleDic;

        /// <summary>
        /// Hour of day from 0 to 24. Update overwrites it from TimeModule unless isDebug is set, so
        /// edits in the inspector only last in debug mode.
        /// </summary>
        [Range(0, 24)] public float dayTime;

        /// <summary>
        /// Current ground wetness. Update eases it toward the blended target instead of setting it
        /// directly.
        /// </summary>
        [Range(0, 1)] public float GroundWet = 0;
        private static readonly int WetPropertyId = Shader.PropertyToID("GroundWet");
        private static readonly int WaveIntensityPropertyId = Shader.PropertyToID("RinWaveIntensity");
        public static readonly int CloudMapPropertyId = Shader.PropertyToID("CloudMap");

        [Range(0, 1)] public float SnowIntensity = 0;
        private static readonly int SnowWaveIntensityPropertyId = Shader.PropertyToID("SnowIntensity");
        private static readonly int WindIntensityPropertyId = Shader.PropertyToID("WindIntensity");
        public Light sun;

        public Material[] groundMats;

        /// <summary>
        /// When set, Update writes a plain white texture to the global cloud map instead of the
        /// heaviest config's CloudMap.
        /// </summary>
        public bool closeCloud = false;

        protected override void OnLoad()
        {
            base.OnLoad();
            // The dictionaries are replaced on each load, which discards entries from an earlier
            // load.
            VolumeDic = new Dictionary<EnvironmentConfig, Volume>();
            CameraBaseParticleDic = new Dictionary<EnvironmentConfig, CameraBaseParticle>();
            config = new Dictionary<EnvironmentConfig, float>();
            environmentModuleConfig = GetConfig<EnvironmentModuleConfig>();
            environmentRoot = UnityEngine.Object.Instantiate(environmentModuleConfig.EnvironmentRoot);
            config.Add(environmentModuleConfig.EnvironmentConfig, 1);
            ShadowIntnsity = environmentModuleConfig.ShadowIntnsity;
            sun = environmentRoot.Sun;
            var graphicSettings = Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings;
            // The callbacks are also invoked once at registration. They read environmentRoot, so
            // they must be added after the root is instantiated above.
            graphicSettings.Postprocessing.AddModifyValueChangedCallbackAndInvokeOnce(OnPostprocessingChanged);
            graphicSettings.DepthOfField.AddModifyValueChangedCallbackAndInvokeOnce(OnDepthOfFieldChanged);
            graphicSettings.MotionBlur.AddModifyValueChangedCallbackAndInvokeOnce(OnMotionBlurChanged);
            graphicSettings.Fog.AddModifyValueChangedCallbackAndInvokeOnce(OnFogChanged);
            // Re-applies the fog setting after an archive is loaded (see OnLoadMapCompelete).
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnLoadMapCompelete;
        }

        private void OnLoadMapCompelete()
        {
            // RenderSettings belong to the active scene, so loading a map can replace the fog
            // flag. This writes the user's setting back.
            RenderSettings.fog = Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.Fog.ModifyValue;
        }

        protected override void OnUnload()
        {
            var graphicSettings = Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings;
            graphicSettings.Postprocessing.OnModifyValueChanged -= OnPostprocessingChanged;
            graphicSettings.DepthOfField.OnModifyValueChanged -= OnDepthOfFieldChanged;
            graphicSettings.MotionBlur.OnModifyValueChanged -= OnMotionBlurChanged;
            graphicSettings.Fog.OnModifyValueChanged -= OnFogChanged;
            // Unity's object check also skips a root that has already been destroyed.
            if (environmentRoot)
            {
                Object.DestroyImmediate(environmentRoot.gameObject);
            }

            environmentRoot = null;
            base.OnUnload();
        }

        private void OnFogChanged(bool isActive)
        {
            RenderSettings.fog = isActive;
        }

        private void OnMotionBlurChanged(bool isActive)
        {
            // Unlike the other toggles, this leaves the common volume enabled and only switches
            // the MotionBlur override inside its profile, if the profile has one.
            if (environmentRoot.CommonEffect == null)
            {
                return;
            }

            if (environmentRoot.CommonEffect.profile.TryGet<MotionBlur>(out var motionBlur))
            {
                motionBlur.active = isActive;
            }
        }

        private void OnDepthOfFieldChanged(bool isActive)
        {
            if (!environmentRoot)
            {
                return;
            }

            environmentRoot.DOFEffect.enabled = isActive;
        }

        private void OnPostprocessingChanged(bool isActive)
        {
            if (!environmentRoot)
            {
                return;
            }


            // Disables the whole common volume component, not a single override.
            environmentRoot.CommonEffect.enabled = isActive;
        }

        public void OnUpdate(float dt)
        {
            // Skips only when time is frozen and lighting is paused at the same time. A nonzero dt
            // still updates while paused.
            if (dt == 0 && MapLightingModule.Instance.pause)
            {
                return;
            }

            Update(dt);
        }

        void Update(float dt)
        {
            if (!isDebug)
            {
                dayTime = TimeModule.Instance.DayHours;
            }

            // Total of all raw weights. For example, weights A = 1 and B = 3 give 4, so A
            // contributes a share of 0.25 and B a share of 0.75 to every blended value below.
            float Weights = 0;

            foreach (var item in config)
            {
                Weights += item.Value;
            }

            Vector3 dirRot = Vector3.zero;
            Color Color = new Color(0, 0, 0, 0f);
            float Intensity = 0;
            float ShadowIntensity = 0;
            Color DaySky = new Color(0, 0, 0, 0f);
            Color DayEquator = new Color(0, 0, 0, 0f);
            Color DayGround = new Color(0, 0, 0, 0f);
            float decayRate = 0;
            Vector2 VoxelLight = new Vector2(0, 0);
            float insideDarkIntensity = 0;
            float groundIntensity = 0;
            // Tracks the heaviest positive entry so its CloudMap can be used. On a tie, the entry
            // met first in dictionary order is kept.
            float maxWeights = float.MinValue;

            float groundWetIntensity = 0;
            float snowIntensity = 0;
            float rinWaveIntensity = 0;
            float windIntensity = 0;
            Color fogColor = new Color(0, 0, 0, 0f);
            float fogStart = 0;
            float fogEnd = 0;
            EnvironmentConfig cloudConfig = null;
            foreach (var item in config)
            {
                var w = item.Value / Weights;
                if (item.Value > 0)
                {
                    if (item.Value > maxWeights)
                    {
                        maxWeights = item.Value;

                        cloudConfig = item.Key;
                    }

                    // Curves are sampled in hours (0 to 24) and gradients at dayTime / 24 (0 to
                    // 1). At 18:00, for example, the gradients are read at 0.75.
                    dirRot.x += item.Key.SunDirX.Evaluate(dayTime) * w;
                    dirRot.y += item.Key.SunDirY.Evaluate(dayTime) * w;
                    dirRot.z += item.Key.SunDirZ.Evaluate(dayTime) * w;
                    Color += item.Key.SunColor.Evaluate(dayTime / 24) * w;
                    Intensity += item.Key.SunIntensity.Evaluate(dayTime) * w;
                    ShadowIntensity += item.Key.SunShadowIntensity.Evaluate(dayTime) * w;
                    DaySky += item.Key.DaySky.Evaluate(dayTime / 24) * w;
                    DayEquator += item.Key.DayEquator.Evaluate(dayTime / 24) * w;
                    DayGround += item.Key.DayGround.Evaluate(dayTime / 24) * w;
                    decayRate += item.Key.decayRate.Evaluate(dayTime) * w;
                    VoxelLight += new Vector2(item.Key.VoxelLightMin.Evaluate(dayTime),
                        item.Key.VoxelLightMax.Evaluate(dayTime)) * w;
                    insideDarkIntensity += item.Key.insideDarkIntensity.Evaluate(dayTime) * w;
                    groundIntensity += item.Key.groundIntensity.Evaluate(dayTime) * w;

                    // Weather values are constants per config, so they blend by weight alone and
                    // do not vary with the hour.
                    groundWetIntensity += item.Key.GroundWetIntensity * w;
                    snowIntensity += item.Key.SnowIntensity * w;
                    rinWaveIntensity += item.Key.RinWaveIntensity * w;
                    windIntensity += item.Key.windIntensity * w;

                    var f = item.Key.fogColor.Evaluate(dayTime / 24) * w;


                    fogColor += f;
                    fogStart += item.Key.fogStart.Evaluate(dayTime) * w;
                    fogEnd += item.Key.fogEnd.Evaluate(dayTime) * w;

                    // Objects are created lazily, the first time a config has positive weight and
                    // an asset to instantiate. CreatePostVolume and CreateCameraBaseParticle use
                    // Add, so the ContainsKey guard prevents duplicates.
                    if (!VolumeDic.ContainsKey(item.Key) && item.Key.postVolumeProfile != null)
                    {
                        CreatePostVolume(item.Key);
                    }

                    if (!CameraBaseParticleDic.ContainsKey(item.Key) && item.Key.CameraBaseParticle != null)
                    {
                        CreateCameraBaseParticle(item.Key);
                    }

                    if (item.Key.postVolumeProfile != null)
                    {
                        VolumeDic[item.Key].gameObject.SetActive(true);
                        // The volume receives the raw weight, not the normalized share, so its
                        // strength follows the weight the caller set.
                        VolumeDic[item.Key].weight = item.Value;
                    }


                    if (item.Key.CameraBaseParticle != null)
                    {
                        CameraBaseParticleDic[item.Key].gameObject.SetActive(true);
                        CameraBaseParticleDic[item.Key].intensity = item.Value;
                    }
                }
                else
                {
                    // At zero or negative weight, the objects already created are only
                    // deactivated, not destroyed.
                    if (item.Key.postVolumeProfile != null)
                    {
                        if (VolumeDic.ContainsKey(item.Key) && VolumeDic[item.Key].gameObject != null)
                        {
                            VolumeDic[item.Key].gameObject.SetActive(false);
                        }
                    }

                    if (item.Key.CameraBaseParticle)
                    {
                        if (CameraBaseParticleDic.ContainsKey(item.Key) && CameraBaseParticleDic[item.Key].gameObject != null)
                        {
                            CameraBaseParticleDic[item.Key].gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Each Euler angle is floored to a 0.2-degree step, so small drifts in the curves do
            // not rotate the sun every frame. For example, 37.47 becomes floor(187.35) / 5 = 37.4,
            // and -0.1 becomes -0.2.
            sun.transform.rotation =
                Quaternion.Euler(Mathf.FloorToInt(5 * dirRot.x) / 5f, Mathf.FloorToInt(5 * dirRot.y) / 5f,
                    Mathf.FloorToInt(5 * dirRot.z) / 5f);
            sun.color = Color;
            sun.intensity = Intensity;
            // The blended shadow strength is clamped to the 0 to 1 range.
            sun.shadowStrength = Mathf.Clamp01(ShadowIntensity);

            MapLightingModule.Instance.DaySky = DaySky;
            MapLightingModule.Instance.DayEquator = DayEquator;
            MapLightingModule.Instance.DayGround = DayGround;
            MapLightingModule.Instance.decayRate = decayRate;
            MapLightingModule.Instance.VoxelLightRange = VoxelLight;
            MapLightingModule.Instance.insideDarkIntensity = insideDarkIntensity;
            MapLightingModule.Instance.groundIntensity = groundIntensity;


            // Lerp clamps its factor at 1. At dt = 0.02, wetness closes 0.1% of the remaining gap
            // per frame, and snow (factor 0.01) closes 0.02%. Rain waves and wind are applied at
            // once, without easing.
            GroundWet = Mathf.Lerp(GroundWet, groundWetIntensity, dt * 0.05f);
            SnowIntensity = Mathf.Lerp(SnowIntensity, snowIntensity, dt * 0.01f);

            Shader.SetGlobalFloat(WetPropertyId, GroundWet);
            Shader.SetGlobalFloat(WaveIntensityPropertyId, rinWaveIntensity);
            Shader.SetGlobalFloat(SnowWaveIntensityPropertyId, SnowIntensity);
            Shader.SetGlobalFloat(WindIntensityPropertyId, windIntensity);

            RenderSettings.fogColor = fogColor;
            RenderSettings.fogStartDistance = fogStart;
            RenderSettings.fogEndDistance = fogEnd;
            // Linear mode is forced so that the blended start and end distances are what shape the
            // fog.
            RenderSettings.fogMode = FogMode.Linear;
            
            // If no entry has positive weight, cloudConfig stays null and the global cloud map
            // keeps its last value unless closeCloud is set.
            if (cloudConfig != null)
            {
                if (!closeCloud)
                {
                    Shader.SetGlobalTexture(CloudMapPropertyId, cloudConfig.CloudMap);
                }
            }
            if (closeCloud)
            {
                Shader.SetGlobalTexture(CloudMapPropertyId, Texture2D.whiteTexture);
            }
        }

        /// <summary>
        /// Clones the config's particle prefab under the root's CameraBaseParticleRoot. Update sets
        /// its intensity and active state afterwards.
        /// </summary>
        private void CreateCameraBaseParticle(EnvironmentConfig config)
        {
            var item = Object.Instantiate(config.CameraBaseParticle.gameObject)
                .GetComponent<CameraBaseParticle>();
            item.transform.SetParent(environmentRoot.CameraBaseParticleRoot);
            CameraBaseParticleDic.Add(config, item);
        }

        /// <summary>
        /// Builds a global volume named after the config and parents it under OtherVolumeGroup, so
        /// destroying the root on unload also removes it.
        /// </summary>
        private void CreatePostVolume(EnvironmentConfig config)
        {
            var gameObject = new GameObject();
            var vol = gameObject.AddComponent<Volume>();
            vol.profile = config.postVolumeProfile;
            vol.isGlobal = true;
            vol.gameObject.name = config.name;
            gameObject.transform.SetParent(environmentRoot.OtherVolumeGroup);
            VolumeDic.Add(config, vol);
        }

        public void ShowSun()
        {
            environmentRoot.Sun.gameObject.SetActive(true);
        }

        public void HideSun()
        {
            environmentRoot.Sun.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the config's volume and particle but leaves them in their dictionaries, so adding
        /// the config again reuses them. The blend drops the config from the next update on.
        /// </summary>
        public void RemoveEnvironmentConfig(EnvironmentConfig RemoveConfig)
        {
            if (VolumeDic.ContainsKey(RemoveConfig))
            {
                VolumeDic[RemoveConfig].gameObject.SetActive(false);
            }

            if (CameraBaseParticleDic.ContainsKey(RemoveConfig))
            {
                CameraBaseParticleDic[RemoveConfig].gameObject.SetActive(false);
            }

            config.Remove(RemoveConfig);
        }
    }
}
