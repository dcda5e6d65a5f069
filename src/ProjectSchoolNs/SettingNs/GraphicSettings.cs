/*
 * Holds the game's graphics options, saves each one in a serialized field and pushes it into
 * Unity's screen, quality and URP settings. Init must run first: it builds a list of resolutions
 * with duplicates removed, takes the window mode and resolution from the registry when it can, and
 * then wraps every field in a SettingProperty inside one container. Each property's callback
 * copies the new value back into its field and applies it to the engine. Picking a non-Custom
 * preset feeds values into the other properties, and Apply, Revert and Reset all go through the
 * shared container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FrameworkNs.SettingNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public class GraphicSettings : IGameSettings, ISettingProperty
    {
        /// <summary>
        /// Stays null until Init runs, and Init returns early once it is set. Revert, Apply and
        /// Reset use it without a null check, so calling them before Init throws.
        /// </summary>
        private SettingPropertyContainer spc;

        [SerializeField] private GraphicPresetType graphicPresetType = GraphicPresetType.Custom;

        public List<Resolution> Resolutions { get; } = new();

        public SettingProperty<FullScreenType> FullScreenMode { get; private set; }

        [SerializeField] private FullScreenType fullScreenMode = FullScreenType.FullScreen;

        public SettingProperty<int> Resloution { get; private set; }
        /// <summary>
        /// The value -1 means "no choice yet" and is turned into the last index of Resolutions. The
        /// value is an index into the filtered Resolutions list, not into Screen.resolutions.
        /// </summary>
        [SerializeField] private int resloution = -1;

        public SettingProperty<GraphicPresetType> GraphicPreset { get; private set; }

        public SettingProperty<ShadowQualityType> ShadowQuality { get; private set; }

        [SerializeField] private ShadowQualityType shadowQuality = ShadowQualityType.Middle;

        public SettingProperty<VegetationQualityType> VegetationQuality { get; private set; }

        [SerializeField] private VegetationQualityType vegetationQuality = VegetationQualityType.VeryHigh;

        public SettingProperty<VsyncMode> V_Sync { get; private set; }
        [SerializeField] private VsyncMode vSyncMode = VsyncMode.On;

        public SettingProperty<FrameRateLockType> FrameRateLock { get; private set; }

        [SerializeField] private FrameRateLockType frameRateLock = FrameRateLockType.Lock60;


        public SettingProperty<bool> AmbientOcclusion { get; private set; }
        [SerializeField] private bool ambientOcclusion = true;

        public SettingProperty<bool> DepthOfField { get; private set; }
        [SerializeField] private bool depthOfField = true;

        public SettingProperty<bool> Postprocessing { get; private set; }
        [SerializeField] private bool postprocessing = true;

        public SettingProperty<bool> FSR { get; private set; }
        [SerializeField] private bool fsr = true;

        public SettingProperty<float> RenderScale { get; private set; }
        [SerializeField] private float renderScale = 1;


        public SettingProperty<AntialiasingMode> Antialiasing { get; private set; }
        [SerializeField] private AntialiasingMode antialiasingMode = AntialiasingMode.SubpixelMorphologicalAntiAliasing;

        public SettingProperty<bool> MotionBlur { get; private set; }

        [SerializeField] private bool motionBlur;

        public SettingProperty<bool> Fog { get; private set; }
        [SerializeField] private bool fog;

        public void Init(bool isNewSetting)
        {
            // Init runs only once, so a second call cannot register the callbacks twice or rebuild
            // the list.
            if (spc != null)
            {
                return;
            }

            InitResolutions();

            spc = new SettingPropertyContainer();

            // InitResolutions always leaves at least one entry, so Count - 1 is never negative and
            // the clamp below has a valid range.
            if (resloution == -1)
            {
                resloution = Resolutions.Count - 1;
            }

            resloution = Mathf.Clamp(resloution, 0, Resolutions.Count - 1);

            // 分辨率相关 start
            if (UnityRegistryUtils.TryScreenFullscreenMode(out int mode))
            {
                // The registry value is cast to Unity's FullScreenMode enum. Exclusive and
                // borderless full screen both become FullScreen, and windowed or maximized become
                // Windowed. Any other value keeps the serialized mode.
                switch ((UnityEngine.FullScreenMode)mode)
                {
                    case UnityEngine.FullScreenMode.ExclusiveFullScreen:
                    case UnityEngine.FullScreenMode.FullScreenWindow:
                        fullScreenMode = FullScreenType.FullScreen;
                        break;
                    case UnityEngine.FullScreenMode.Windowed:
                    case UnityEngine.FullScreenMode.MaximizedWindow:
                        fullScreenMode = FullScreenType.Windowed;
                        break;
                }
            }

            // 通过注册表获取到的分辨率不一定对
            Vector2Int registryResolution = default;
            // A registry size that appears in Resolutions replaces the saved index. A size that is
            // missing from the list leaves the saved index as it is.
            if (UnityRegistryUtils.TryGetScreenResolution(ref registryResolution))
            {
                int index = Resolutions.FindIndex(t => t.width == registryResolution.x && t.height == registryResolution.y);
                if (index >= 0)
                {
                    resloution = index;
                }
            }

            spc.AddProperty(FullScreenMode = new SettingProperty<FullScreenType>(FullScreenType.FullScreen, fullScreenMode))
                .AddRawValueChangedCallbackAndInvokeOnce(cur =>
                {
                    fullScreenMode = cur;
                    ApplyResolution();
                });
            // This property gets its callback through the constructor instead of an Add...Callback
            // call. Its default is the last index of Screen.resolutions, and ApplyResolution
            // clamps whatever index arrives to the bounds of Resolutions.
            spc.AddProperty(Resloution = new SettingProperty<int>(-1, resloution, cur =>
                         {
                             resloution = cur;
                             ApplyResolution();
                         }))
                .GetDefaultValue = () => Screen.resolutions.Length - 1;
            // 分辨率相关 end

            spc.AddProperty(ShadowQuality = new SettingProperty<ShadowQualityType>(ShadowQualityType.Middle, shadowQuality))
                .AddModifyValueChangedCallbackAndInvokeOnce(cur =>
                {
                    shadowQuality = cur;
                    // Close turns off main-light shadows. Every other level turns them on and
                    // doubles the shadow map size, from 256 at VeryLow to 4096 at VeryHigh. An
                    // enum value outside the six cases throws.
                    switch (shadowQuality)
                    {
                        case ShadowQualityType.Close:
                            UnityGraphicsBullshit.MainLightCastShadows = false;
                            break;
                        case ShadowQualityType.VeryLow:
                            UnityGraphicsBullshit.MainLightCastShadows = true;
                            UnityGraphicsBullshit.MainLightShadowResolution = UnityEngine.Rendering.Universal.ShadowResolution._256;
                            break;
                        case ShadowQualityType.Low:
                            UnityGraphicsBullshit.MainLightCastShadows = true;
                            UnityGraphicsBullshit.MainLightShadowResolution = UnityEngine.Rendering.Universal.ShadowResolution._512;
                            break;
                        case ShadowQualityType.Middle:
                            UnityGraphicsBullshit.MainLightCastShadows = true;
                            UnityGraphicsBullshit.MainLightShadowResolution = UnityEngine.Rendering.Universal.ShadowResolution._1024;
                            break;
                        case ShadowQualityType.High:
                            UnityGraphicsBullshit.MainLightCastShadows = true;
                            UnityGraphicsBullshit.MainLightShadowResolution = UnityEngine.Rendering.Universal.ShadowResolution._2048;
                            break;
                        case ShadowQualityType.VeryHigh:
                            UnityGraphicsBullshit.MainLightCastShadows = true;
                            UnityGraphicsBullshit.MainLightShadowResolution = UnityEngine.Rendering.Universal.ShadowResolution._4096;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });

            spc.AddProperty(VegetationQuality = new SettingProperty<VegetationQualityType>(VegetationQualityType.VeryHigh, vegetationQuality))
                .AddRawValueChangedCallbackAndInvokeOnce(cur =>
                {
                    vegetationQuality = cur;
                });

            // V-Sync and FrameRateLock both call ApplyFrameRate, because each one's effect depends
            // on the other.
            spc.AddProperty(V_Sync = new SettingProperty<VsyncMode>(VsyncMode.On, vSyncMode).AddRawValueChangedCallbackAndInvokeOnce(cur =>
            {
                vSyncMode = cur;
                ApplyFrameRate();
            }));

            spc.AddProperty(AmbientOcclusion = new SettingProperty<bool>(false, ambientOcclusion)).AddModifyValueChangedCallbackAndInvokeOnce(cur =>
            {
                ambientOcclusion = cur;
                ApplyAmbientOcclusion();
            });
            spc.AddProperty(DepthOfField = new SettingProperty<bool>(false, depthOfField)).AddModifyValueChangedCallbackAndInvokeOnce(cur => { depthOfField = cur; });
            spc.AddProperty(Postprocessing = new SettingProperty<bool>(false, postprocessing)).AddModifyValueChangedCallbackAndInvokeOnce(cur => { postprocessing = cur; });
            // FSR is set on the active pipeline only when it is a UniversalRenderPipelineAsset.
            // Turning it off goes back to the Auto upscaling filter.
            spc.AddProperty(FSR = new SettingProperty<bool>(true, fsr)).AddModifyValueChangedCallbackAndInvokeOnce(cur =>
            {
                fsr = cur;
                if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset universalRenderPipelineAsset)
                {
                    universalRenderPipelineAsset.upscalingFilter = fsr ? UpscalingFilterSelection.FSR : UpscalingFilterSelection.Auto;
                }
            });
            spc.AddProperty(RenderScale = new SettingProperty<float>(1, renderScale)).AddModifyValueChangedCallbackAndInvokeOnce(cur =>
            {
                renderScale = cur;
                if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset universalRenderPipelineAsset)
                {
                    universalRenderPipelineAsset.renderScale = renderScale;
                }
            });
            spc.AddProperty(FrameRateLock = new SettingProperty<FrameRateLockType>(FrameRateLockType.Lock60, frameRateLock)).AddRawValueChangedCallbackAndInvokeOnce(cur =>
            {
                frameRateLock = cur;
                ApplyFrameRate();
            });
            spc.AddProperty(Antialiasing = new SettingProperty<AntialiasingMode>(AntialiasingMode.SubpixelMorphologicalAntiAliasing, antialiasingMode)).AddModifyValueChangedCallbackAndInvokeOnce(cur =>
            {
                antialiasingMode = cur;
            });
            spc.AddProperty(MotionBlur = new SettingProperty<bool>(false, motionBlur)).AddModifyValueChangedCallbackAndInvokeOnce(cur => { motionBlur = cur; });
            spc.AddProperty(Fog = new SettingProperty<bool>(false, fog)).AddModifyValueChangedCallbackAndInvokeOnce(cur => { fog = cur; });

            // The preset is registered last because OnGraphicPresetModify calls SetModifyValue on
            // ShadowQuality, RenderScale and the other properties. Those must already be assigned
            // by the time this callback can fire.
            spc.AddProperty(GraphicPreset = new SettingProperty<GraphicPresetType>(GraphicPresetType.Custom, graphicPresetType))
                .AddModifyValueChangedCallbackAndInvokeOnce(cur =>
                {
                    graphicPresetType = cur;
                    OnGraphicPresetModify();
                });

            // A new settings file gets the automatically detected preset and a 60 fps lock, and is
            // applied right away.
            if (isNewSetting)
            {
                GraphicPreset.SetModifyValue(GraphicPresetAutomatic.GetGraphicPresetAutomatic());
                FrameRateLock.SetModifyValue(FrameRateLockType.Lock60);
                Apply();
            }

            // Switch设备性能较差，使用VeryLow画质
            if (PlatformUtil.IsPlatform(RuntimePlatform.Switch))
            {
                GraphicPreset.SetModifyValue(GraphicPresetType.VeryLow);
                Apply();
            }
        }

        private void ApplyAmbientOcclusion()
        {
            try
            {
                // The cast throws when the pipeline is not URP, and the catch below logs that.
                // Renderer data comes from URP's private field "m_RendererDataList" through
                // reflection. Only the first renderer in the list is searched.
                UniversalRenderPipelineAsset pipeline = (UniversalRenderPipelineAsset)GraphicsSettings.renderPipelineAsset;
                ScriptableRendererData rendererData = ((ScriptableRendererData[])pipeline.GetType().GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.GetValue(pipeline))?[0];
                ScriptableRendererFeature renderFeature = null;
                if (rendererData != null)
                {
                    // The feature is found by its exact asset name. If no feature has that name,
                    // the method returns and does nothing.
                    renderFeature = rendererData.rendererFeatures.Find(x => x.name == "NewScreenSpaceAmbientOcclusion");
                }

                if (renderFeature == null)
                {
                    return;
                }

                renderFeature.SetActive(ambientOcclusion);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void ApplyFrameRate()
        {
            // Any V-Sync mode other than Off forces the lock to Unlock, so the engine's target
            // frame rate does not fight the sync interval. For example, Half with Lock144 gives
            // vSyncCount 2 and targetFrameRate -1. Off with Lock144 gives vSyncCount 0 and
            // targetFrameRate 144.
            FrameRateLockType _frameRateLock = vSyncMode != VsyncMode.Off ? FrameRateLockType.Unlock : frameRateLock;
            QualitySettings.vSyncCount = vSyncMode switch
            {
                VsyncMode.On => 1,
                VsyncMode.Half => 2,
                _ => 0
            };
            switch (_frameRateLock)
            {
                case FrameRateLockType.Unlock:
                    // The value -1 removes the explicit frame cap and leaves the platform default
                    // in place.
                    Application.targetFrameRate = -1;
                    break;
                case FrameRateLockType.Lock30:
                    Application.targetFrameRate = 30;
                    break;
                case FrameRateLockType.Lock45:
                    Application.targetFrameRate = 45;
                    break;
                case FrameRateLockType.Lock60:
                    Application.targetFrameRate = 60;
                    break;
                case FrameRateLockType.Lock75:
                    Application.targetFrameRate = 75;
                    break;
                case FrameRateLockType.Lock90:
                    Application.targetFrameRate = 90;
                    break;
                case FrameRateLockType.Lock120:
                    Application.targetFrameRate = 120;
                    break;
                case FrameRateLockType.Lock144:
                    Application.targetFrameRate = 144;
                    break;
                case FrameRateLockType.Lock165:
                    Application.targetFrameRate = 165;
                    break;
                case FrameRateLockType.Lock240:
                    Application.targetFrameRate = 240;
                    break;
            }
        }

        private void OnGraphicPresetModify()
        {
            // Custom leaves every individual option as the user set it. A preset with no entry in
            // the config is ignored the same way.
            if (graphicPresetType == GraphicPresetType.Custom)
            {
                return;
            }

            GraphicPreset graphicPreset = FrameworkNs.Framework.ConfigMgr.GetConfig<GraphicPresetConfig>().GetGraphicPreset(graphicPresetType);
            if (graphicPreset == null)
            {
                return;
            }

            // Only shadows, vegetation, AO, depth of field, post-processing, render scale,
            // anti-aliasing, motion blur and fog come from a preset. Resolution, window mode, FSR,
            // V-Sync and the frame lock are left unchanged.
            ShadowQuality.SetModifyValue(graphicPreset.ShadowQualityType);
            VegetationQuality.SetModifyValue(graphicPreset.VegetationQualityType);
            AmbientOcclusion.SetModifyValue(graphicPreset.ambientOcclusion);
            DepthOfField.SetModifyValue(graphicPreset.depthOfField);
            Postprocessing.SetModifyValue(graphicPreset.postprocessing);
            RenderScale.SetModifyValue(graphicPreset.renderScale);
            // The preset stores anti-aliasing as a flag. True maps to SMAA and false maps to None.
            Antialiasing.SetModifyValue(graphicPreset.SMAA ? AntialiasingMode.SubpixelMorphologicalAntiAliasing : AntialiasingMode.None);
            MotionBlur.SetModifyValue(graphicPreset.motionBlur);
            Fog.SetModifyValue(graphicPreset.fog);
        }

        // 一些电脑会有一样的分辨率仅屏幕刷新率不同的情况，人可能看不出来区别
        private void InitResolutions()
        {
            Resolutions.Clear();

            Resolution[] raw = Screen.resolutions;
            // Keyed by width and height, this holds the entry with the highest refresh rate for
            // each size. Because the comparison uses <=, a later entry with an equal rate replaces
            // the earlier one.
            Dictionary<(int w, int h), Resolution> best = new();

            for (int i = 0; i < raw.Length; i++)
            {
                Resolution r = raw[i];
                if (!best.TryGetValue((r.width, r.height), out var cur) || cur.refreshRate <= r.refreshRate)
                {
                    best[(r.width, r.height)] = r;
                }
            }

            // The second pass walks the raw array in its original order and keeps the entries
            // whose rate equals their size's best. For example, 1920x1080@60, 1920x1080@144 and
            // 1280x720@60 give 1920x1080@144 and 1280x720@60. Two raw entries with the same size
            // and the same top rate are both kept.
            for (int i = 0; i < raw.Length; i++)
            {
                Resolution cand = raw[i];
                if (best.TryGetValue((cand.width, cand.height), out Resolution topForRes) &&
                    cand.refreshRate == topForRes.refreshRate)
                {
                    Resolutions.Add(cand);
                }
            }

            // An empty Screen.resolutions falls back to the current resolution, so the list is
            // never empty.
            if (Resolutions.Count <= 0)
            {
                Resolutions.Add(Screen.currentResolution);
            }
        }

        // SetResolution和SetFullScreen分开调用会导致分辨率设置不生效，全屏切换窗口化后仍然是不正确的分辨率
        private void ApplyResolution()
        {
            // The sentinel and clamp are applied again here because the index may come from the
            // property callback as -1 or out of range. For example, index 9 with a 4-entry list
            // becomes 3.
            if (resloution == -1)
            {
                resloution = Resolutions.Count - 1;
            }

            resloution = Mathf.Clamp(resloution, 0, Resolutions.Count - 1);
            Resolution res = Resolutions[resloution];
            // Full screen is read from FullScreenMode.RawValue, so a FullScreenMode change and a
            // resolution change both go into the same combined call.
            Screen.SetResolution(res.width, res.height, FullScreenMode.RawValue == FullScreenType.FullScreen, res.refreshRate);
        }

        public void Revert()
        {
            // Revert, Apply and Reset all act on every property registered in Init at once.
            spc.Revert();
        }

        public void Apply()
        {
            spc.Apply();
        }

        public void Reset()
        {
            // After the container resets, the preset is chosen again for the platform. Switch
            // always gets VeryLow and other platforms get the detected preset, then the result is
            // applied.
            spc.Reset();
            // Switch设备性能较差，使用VeryLow画质
            if (PlatformUtil.IsPlatform(RuntimePlatform.Switch))
            {
                GraphicPreset.SetModifyValue(GraphicPresetType.VeryLow);
            }
            else
            {
                GraphicPreset.SetModifyValue(GraphicPresetAutomatic.GetGraphicPresetAutomatic());
            }

            Apply();
        }

        /// <summary>
        /// Only two window states exist here. Borderless and exclusive full screen both map to
        /// FullScreen when read from the registry.
        /// </summary>
        public enum FullScreenType
        {
            Windowed,
            FullScreen
        }

        [Serializable]
        public enum FrameRateLockType
        {
            Lock30,
            Lock45,
            Lock60,
            Lock75,
            Lock90,
            Lock120,
            Lock144,
            Lock165,
            Lock240,
            Unlock
        }

        /// <summary>
        /// Each level above Close sets the shadow map resolution in ShadowQuality's callback, and
        /// Close disables main-light shadows entirely.
        /// </summary>
        public enum ShadowQualityType
        {
            Close,
            VeryLow,
            Low,
            Middle,
            High,
            VeryHigh
        }

        [Serializable]
        public enum VegetationQualityType
        {
            Close,
            VeryLow,
            Low,
            Middle,
            High,
            VeryHigh
        }

        /// <summary>
        /// These become QualitySettings.vSyncCount values: Off is 0, On is 1 and Half is 2.
        /// </summary>
        public enum VsyncMode
        {
            Off,
            On,
            Half
        }
    }
}
