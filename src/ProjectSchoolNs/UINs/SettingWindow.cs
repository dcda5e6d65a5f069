/*
 * Edits pending ("modify") copies of the values held by GameSettingManager's settings groups, then
 * commits, discards or resets them as a batch. RefreshUI binds each row widget to a setting's
 * ModifyValue with a callback that writes back through SetModifyValue and raises IsModify, which
 * enables the revert and confirm buttons. Child components implementing ISettingWindowPart are
 * gathered in Awake and get the same init, apply, revert, reset, refresh and tab-leave calls, so
 * tab pages with their own logic plug into the same flow. Closing the window with unconfirmed
 * changes reverts them, and a graphics-preset listener held between OnEnable and OnDisable keeps
 * the dependent quality rows in step with the preset.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UserAgreementNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityExtensions.Tween;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SettingWindow : UIPanelBase
    {
        [SerializeField] private Button resetBtn;
        [SerializeField] private Button revertBtn;
        [SerializeField] private Button confirmBtn;
        [SerializeField] private TabControl tabControl;

        public SettingElement_Switch DisplayMode_UI; //显示模式
        public SettingElement_Switch Resloution_UI;  //分辨率
        public SettingElement_Switch GraphicPreset_UI;
        public SettingElement_Switch V_Sync_UI; //垂直同步
        public SettingElement_Switch FrameRateLock_UI; //帧率锁定

        public SettingElement_Switch ShadowQuality_UI; //阴影质量
        public SettingElement_Switch VegetationQuality_UI; //植被质量
        public SettingElement_toggle AmbientOcclusion_UI;  //环境光遮蔽
        public SettingElement_toggle DepthOfField_UI;      //景深
        public SettingElement_toggle Fog_UI;               //雾效
        public SettingElement_toggle Postprocessing_UI;    //特效
        public SettingElement_toggle FSR_UI;               //FSR
        public SettingElement_Slider RenderScale_UI;       //渲染缩放
        public SettingElement_toggle FPS_UI;               //帧率
        [SerializeField] private SettingElement_toggle analytics_UI;  //数据统计

        public SettingElement_Switch Language_UI;                   //语言
        public SettingElement_Switch UIScale_UI;                    //界面尺寸
        public SettingElement_toggle OpenEdgeScroll_UI;
        public SettingElement_toggle ClampCursorInWindow_UI;
        public SettingElement_Slider EdgeScrollSpeed_UI;
        public SettingElement_toggle AutoSaveByDay;
        public SettingElement_Slider KeyMoveSpeed_UI;               //键盘移动
        public SettingElement_Slider KeyRotateSpeed_UI;             //键盘旋转
        public SettingElement_Slider GlobalVolume_UI;                //全局音量
        public SettingElement_Slider musicVolume_UI;                 //音乐音量
        public SettingElement_Slider soundEffectVolume_UI;           //音效
                                                                 
        public SettingElement_Slider EnvirounmentSoundVolume_UI;     //环境音效

        /// <summary>
        /// Backing field for IsModify; RefreshUI and OnDisable write it directly, skipping the
        /// setter, so they set the button state themselves or leave it to the next RefreshUI.
        /// </summary>
        private bool isModify = false;
        /// <summary>
        /// Page that was selected before the latest tab change, so OnSelectChanged can notify the
        /// part being left; RefreshUI resyncs it to the current page.
        /// </summary>
        private TabPage lastTabPage = null;
        /// <summary>
        /// Filled once in Awake and walked by ApplyModify and RevertModify, so parts added under
        /// the window later are not notified.
        /// </summary>
        private List<ISettingWindowPart> settingWindowParts = new List<ISettingWindowPart>();
        /// <summary>
        /// Static, so it is shared by every instance; when true the first tab stays visible on
        /// non-standalone platforms.
        /// </summary>
        public static bool EnableGPUTest = false;

        public bool IsModify
        {
            get { return isModify; }
            // The equality check makes the button updates and RefreshResetBtn run only on a real
            // transition; revert and confirm are clickable exactly while changes are pending.
            set
            {
                if (isModify == value)
                    return;

                isModify = value;

                if (isModify)
                {
                    revertBtn.interactable = true;
                    confirmBtn.interactable = true;
                }
                else
                {
                    revertBtn.interactable = false;
                    confirmBtn.interactable = false;
                }
                RefreshResetBtn();
            }
        }

        private void Awake()
        {
            tabControl.OnSelectChanged.AddListener(OnSelectChanged);
            // On non-standalone platforms the first tab is hidden unless EnableGPUTest is set, and
            // the last tab is hidden in every case.
            if (!PlatformUtil.IsStandalone() && !EnableGPUTest)
            {
                tabControl.TabTitles[0].Visible = false;
            }
            if (!PlatformUtil.IsStandalone())
            {
                var index = tabControl.TabTitles.Count - 1;
                tabControl.TabTitles[index].Visible = false;
            }
            // Passing true includes inactive children, so parts on tab pages that are not shown
            // yet still receive InitWindow.
            settingWindowParts.AddRange(GetComponentsInChildren<ISettingWindowPart>(true));
            foreach (var part in settingWindowParts)
            {
                part.InitWindow(this);
            }

            // Unity's implicit bool check makes the analytics row optional; when it is assigned it
            // is forced active.
            if (analytics_UI)
            {
                analytics_UI.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs whenever the tab changes; the part being left is notified, but no part is notified on
        /// the first selection while lastTabPage is still null.
        /// </summary>
        private void OnSelectChanged()
        {
            // Runs before the early returns, so the reset button follows every selection event,
            // even when the same page is selected again.
            RefreshResetBtn();
            var currentTabPage = tabControl.GetCurrentSelectTab().TabPage;
            if (currentTabPage == lastTabPage) return;
            var previousTabPage = lastTabPage;
            lastTabPage = currentTabPage;
            if (previousTabPage == null) return;
            var part = previousTabPage.GetComponent<ISettingWindowPart>();
            if (ObjectUtility.IsNotNull(part))
            {
                part.OnSwitchPart();
            }
        }
        
        /// <summary>
        /// A page with an ISettingWindowPart decides through NeedResetBtn; otherwise the page name
        /// picks the state, and only the three names in the first case group show an enabled reset
        /// button.
        /// </summary>
        public void RefreshResetBtn()
        {
            var tabTitle = tabControl.GetCurrentSelectTab();
            if (tabTitle == null || tabTitle.TabPage == null)
            {
                resetBtn.gameObject.SetActive(false);
                return;
            }
            var part = tabTitle.TabPage.GetComponent<ISettingWindowPart>();
            if (ObjectUtility.IsNotNull(part))
            {
                resetBtn.gameObject.SetActive(part.NeedResetBtn);
                resetBtn.interactable = true;
                return;
            }
            
            switch (tabTitle.TabPage.TabPageName)
            {
                case "显示设置":
                case "游戏设置":
                case "声音设置":
                    resetBtn.gameObject.SetActive(true);
                    resetBtn.interactable = true;
                    return;
                // These names and any unlisted name hide the reset button without changing its
                // interactable state.
                case "语言设置":
                case "LiveInteraction":
                    resetBtn.gameObject.SetActive(false);
                    return;
                default:
                    resetBtn.gameObject.SetActive(false);
                    return;
            }
        }

        /// <summary>
        /// Without a UIModule instance the panel cannot be popped through the UI stack, so it is
        /// just deactivated.
        /// </summary>
        public void popGameSettingUI()
        {
            if (Module<UIModule>.Instance == null)
            {
                this.gameObject.SetActive(false);
                return;
            }
            
            PopState();
        }

        public void ApplyModify()
        {
            // Captured before anything is applied, so a language change made by this apply can be
            // detected afterwards.
            var lang = Framework.I18nMgr.CurrentLanguage;
            // Parts apply first, then the shared settings are applied and saved; RefreshUI then
            // rebinds every row and clears IsModify.
            foreach (var part in settingWindowParts)
            {
                part.OnApply();
            }

            Singleton<GameSettingManager>.Instance.GameSettings.Apply();
            Singleton<GameSettingManager>.Instance.SaveSetting();
            RefreshUI();
            // A language change only shows a confirm-only message box here; the text it shows asks
            // for a restart.
            if (Framework.I18nMgr.CurrentLanguage != lang)
            {
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("key语言切换title","语言切换"),
                    Framework.I18nMgr.GetText("key语言切换content","文本已修改，请重启游戏生效"), "removeIcon",
                    new [] { CommonButton.NewConfirmConfig() });
            }
        }

        public void RevertModify()
        {
            // The shared settings are reverted before the parts, the reverse of ApplyModify's
            // order.
            Singleton<GameSettingManager>.Instance.GameSettings.Revert();
            foreach (var part in settingWindowParts)
            {
                part.OnRevert();
            }

            RefreshUI();
        }

        /// <summary>
        /// Reset is scoped to the current page: a page with its own part resets only that part and
        /// nothing is saved here; any other page resets the graphic, generic, audio and other
        /// groups (not input or language) and saves at once, without an apply step.
        /// </summary>
        public void ResetSettings()
        {
            var tabTitle = tabControl.GetCurrentSelectTab();
            if (tabTitle.TabPage == null) return;
            
            var part = tabTitle.TabPage.GetComponent<ISettingWindowPart>();
            if (ObjectUtility.IsNotNull(part))
            {
                part.Reset();
                return;
            }
            
            Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.Reset();
            Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.Reset();
            Singleton<GameSettingManager>.Instance.GameSettings.AudioSettings.Reset();
            Singleton<GameSettingManager>.Instance.GameSettings.OtherSettings.Reset();
                
            Singleton<GameSettingManager>.Instance.SaveSetting();
            RefreshUI();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Rows are bound from the current modify values before the first tab is selected, so
            // the first OnSelectChanged sees filled widgets.
            RefreshUI();

            tabControl.SelectFirstTab();
            // Subscribed on every enable and removed in OnDisable, which keeps one subscription
            // per enabled period.
            Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.GraphicPreset
                .OnModifyValueChanged += GraphicPresetOnOnModifyValueChanged;
        }

        protected override void OnDisable()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.GraphicPreset
                .OnModifyValueChanged -= GraphicPresetOnOnModifyValueChanged;
            // Closing without confirming throws away pending shared changes; only
            // GameSettings.Revert runs, not the parts' OnRevert, and the buttons are left for the
            // next RefreshUI to reset.
            if (isModify)
            {
                Singleton<GameSettingManager>.Instance.GameSettings.Revert();
                isModify = false;
            }

            base.OnDisable();
        }

        private void OnCancel()
        {
            // A page implementing ISettingWindowPart can consume the back action by returning
            // false from BigBack, which keeps the window open.
            if (tabControl.GetCurrentSelectTab() is { TabPage: ISettingWindowPart part } && !part.BigBack())
            {
                return;
            }
            
            // With a TweenPlayer the close plays the tween backwards; without one the object is
            // deactivated at once.
            if (TryGetComponent<TweenPlayer>(out var tween))
            {
                tween.SetBackDirectionAndEnabled();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void GraphicPresetOnOnModifyValueChanged(GraphicPresetType cur)
        {
            // Custom is the value each quality callback writes, so in that case only the preset
            // switch is updated and the detail rows keep their values.
            if (cur == GraphicPresetType.Custom)
            {
                GraphicPreset_UI.hSwitch.SetSelection((int)cur);
                return;
            }

            // For a named preset, the rows are read back from the current modify values of shadow,
            // vegetation, ambient occlusion, depth of field, post-processing and fog.
            ShadowQuality_UI.hSwitch.SetSelection((int)Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings
                .ShadowQuality.ModifyValue);
            VegetationQuality_UI.hSwitch.SetSelection((int)Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings
                .VegetationQuality.ModifyValue);
            // SetIsOnWithoutNotify updates each toggle without raising its onValueChanged event.
            AmbientOcclusion_UI.settoggle.SetIsOnWithoutNotify(Singleton<
                GameSettingManager>.Instance.GameSettings.GraphicSettings.AmbientOcclusion.ModifyValue);
            DepthOfField_UI.settoggle.SetIsOnWithoutNotify(Singleton<
                GameSettingManager>.Instance.GameSettings.GraphicSettings.DepthOfField.ModifyValue);
            Postprocessing_UI.settoggle.SetIsOnWithoutNotify(Singleton<
                GameSettingManager>.Instance.GameSettings.GraphicSettings.Postprocessing.ModifyValue);
            Fog_UI.settoggle.SetIsOnWithoutNotify(Singleton<
                GameSettingManager>.Instance.GameSettings.GraphicSettings.Fog.ModifyValue);
        }

        private void RefreshUI()
        {
            // Rebinding from ModifyValue means no edit is pending, so the flag and buttons are
            // cleared without calling the IsModify setter.
            isModify = false;
            revertBtn.interactable = false;
            confirmBtn.interactable = false;
            // Data collection is bound to UserAgreementManager, not to a modify value: toggling it
            // calls Agree or Deny at once, never sets IsModify, and is not undone by revert.
            if(analytics_UI)
                analytics_UI.SetData(Framework.I18nMgr.GetText("数据采集"), Singleton<UserAgreementManager>.Instance.IsAgree, (v) =>
                {
                    if (v)
                    {
                        Singleton<UserAgreementManager>.Instance.Agree();
                    }
                    else
                    {
                        Singleton<UserAgreementManager>.Instance.Deny();
                    }
                });

            var graphicSettings = Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings;
            DisplayMode_UI.SetData(Framework.I18nMgr.GetText("显示模式"),
                (int)graphicSettings.FullScreenMode.ModifyValue, TextTable.GetFullScreenTypeNames(), (v) =>
                {
                    IsModify = true;
                    graphicSettings.FullScreenMode.SetModifyValue((GraphicSettings.FullScreenType)v);
                });
            // The selected value is an index into graphicSettings.Resolutions, and
            // GetResolutionStringList builds the labels in the same order.
            Resloution_UI.SetData(Framework.I18nMgr.GetText("显示分辨率"),
                graphicSettings.Resloution.ModifyValue, GetResolutionStringList(graphicSettings.Resolutions), (v) =>
                {
                    IsModify = true;
                    graphicSettings.Resloution.SetModifyValue(v);
                });
            // The preset row is optional; when it is missing, the preset is still changed
            // indirectly by the quality callbacks below.
            if (GraphicPreset_UI)
            {
                GraphicPreset_UI.SetData(Framework.I18nMgr.GetText("图形预设"),
                    (int)graphicSettings.GraphicPreset.ModifyValue, TextTable.GetGraphicPresetTypeNames(), (v) =>
                    {
                        IsModify = true;
                        graphicSettings.GraphicPreset.SetModifyValue((GraphicPresetType)v);
                    }, 1);
            }
            
            V_Sync_UI.SetData(Framework.I18nMgr.GetText("垂直同步"),
                (int)graphicSettings.V_Sync.ModifyValue, TextTable.GetVsyncTypeNames(), (v) =>
                {
                    IsModify = true;
                    graphicSettings.V_Sync.SetModifyValue((GraphicSettings.VsyncMode)v);
                    // The frame-rate lock row is shown only while vertical sync is Off; this line
                    // updates it on change, and the one after binding sets it on refresh.
                    FrameRateLock_UI.gameObject.SetActive(v == (int)GraphicSettings.VsyncMode.Off);
                });

            FrameRateLock_UI.SetData(Framework.I18nMgr.GetText("帧率锁定"),
                (int)graphicSettings.FrameRateLock.ModifyValue, TextTable.GetFrameRateLockTypeNames(), (v) =>
                {
                    IsModify = true;
                    graphicSettings.FrameRateLock.SetModifyValue((GraphicSettings.FrameRateLockType)v);
                });
            FrameRateLock_UI.gameObject.SetActive(graphicSettings.V_Sync.ModifyValue ==
                                                     GraphicSettings.VsyncMode.Off);

            ShadowQuality_UI.SetData(Framework.I18nMgr.GetText("阴影质量"),
                (int)graphicSettings.ShadowQuality.ModifyValue, TextTable.GetShadowQualityTypeNames(), (v) =>
                {
                    IsModify = true;
                    // Each graphics-detail edit first switches the preset to Custom and then
                    // stores its own value, so the preset listener takes its Custom branch.
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.ShadowQuality.SetModifyValue((GraphicSettings.ShadowQualityType)v);
                });
            VegetationQuality_UI.SetData(Framework.I18nMgr.GetText("植被质量"),
                (int)graphicSettings.VegetationQuality.ModifyValue, TextTable.GetVegetationQualityTypeNames(), (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.VegetationQuality.SetModifyValue((GraphicSettings.VegetationQualityType)v);
                });
            AmbientOcclusion_UI.SetData(Framework.I18nMgr.GetText("环境光遮蔽"),
                graphicSettings.AmbientOcclusion.ModifyValue, (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.AmbientOcclusion.SetModifyValue(v);
                });
            DepthOfField_UI.SetData(Framework.I18nMgr.GetText("景深"),
                graphicSettings.DepthOfField.ModifyValue, (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.DepthOfField.SetModifyValue(v);
                });

            Fog_UI.SetData(Framework.I18nMgr.GetText("雾效"),
                graphicSettings.Fog.ModifyValue, (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.Fog.SetModifyValue(v);
                });
            Postprocessing_UI.SetData(Framework.I18nMgr.GetText("屏幕特效"),
                graphicSettings.Postprocessing.ModifyValue, (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.Postprocessing.SetModifyValue(v);
                });

            // FSR, like the non-graphics rows below, leaves the graphics preset unchanged.
            FSR_UI.SetData(Framework.I18nMgr.GetText("FSR"),
                graphicSettings.FSR.ModifyValue, (v) =>
                {
                    IsModify = true;
                    graphicSettings.FSR.SetModifyValue(v);
                });

            // Render scale runs from 0.5 to 1, shown with two decimals, for example 0.75.
            RenderScale_UI.Formart = "0.00";
            RenderScale_UI.SetData(Framework.I18nMgr.GetText("渲染缩放"),
                graphicSettings.RenderScale.ModifyValue, 0.5f, 1f, (v) =>
                {
                    IsModify = true;
                    graphicSettings.GraphicPreset.SetModifyValue(GraphicPresetType.Custom);
                    graphicSettings.RenderScale.SetModifyValue(v);
                });
            var genericSettings = Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings;
            var inputSettings = Singleton<GameSettingManager>.Instance.GameSettings.InputSettings;

            // The UI scale row is hidden on Switch; on other platforms it is reactivated and
            // rebound on every refresh.
            if (PlatformUtil.IsPlatform(RuntimePlatform.Switch))
            {
                UIScale_UI.gameObject.SetActive(false);
            }
            else
            {
                UIScale_UI.gameObject.SetActive(true);
                UIScale_UI.SetData(Framework.I18nMgr.GetText("界面尺寸"),
                    (int)genericSettings.UI_Scale.ModifyValue, TextTable.GetUIScaleTypeNames(), (v) =>
                    {
                        IsModify = true;
                        genericSettings.UI_Scale.SetModifyValue((UIScale)v);
                    });
            }


            // Edge scrolling, its speed and cursor clamping exist only on standalone platforms;
            // elsewhere the rows are hidden and not bound.
            if (PlatformUtil.IsStandalone())
            {
                OpenEdgeScroll_UI.SetData(Framework.I18nMgr.GetText("屏幕边缘滚动"),
                    genericSettings.EdgeScroll.ModifyValue, (v) =>
                    {
                        IsModify = true;
                        genericSettings.EdgeScroll.SetModifyValue(v);
                    });
                EdgeScrollSpeed_UI.IsPercentage = false;
                EdgeScrollSpeed_UI.Formart = "0.00";
                EdgeScrollSpeed_UI.SetData(Framework.I18nMgr.GetText("屏幕边缘滚动速度"),
                    genericSettings.EdgeScrollSpeed.ModifyValue, 0.2f, 3.0f, (v) =>
                    {
                        IsModify = true;
                        genericSettings.EdgeScrollSpeed.SetModifyValue(v);
                    });
                ClampCursorInWindow_UI.SetData(Framework.I18nMgr.GetText("限制鼠标在窗口内"),
                    genericSettings.ClampCursorInWindow.ModifyValue, (v) =>
                    {
                        IsModify = true;
                        genericSettings.ClampCursorInWindow.SetModifyValue(v);
                    });
            }
            else
            {
                OpenEdgeScroll_UI.gameObject.SetActive(false);
                EdgeScrollSpeed_UI.gameObject.SetActive(false);
                ClampCursorInWindow_UI.gameObject.SetActive(false);
            }

            // Keyboard move and rotate speeds run from 0.2 to 3.0 and are shown as plain numbers
            // with two decimals rather than percentages.
            KeyMoveSpeed_UI.IsPercentage = false;
            KeyMoveSpeed_UI.Formart = "0.00";
            KeyMoveSpeed_UI.SetData(Framework.I18nMgr.GetText("键盘移动灵敏度"),
                genericSettings.KeyMoveSpeed.ModifyValue, 0.2f, 3.0f, (v) =>
                {
                    IsModify = true;
                    genericSettings.KeyMoveSpeed.SetModifyValue(v);
                });
            KeyRotateSpeed_UI.IsPercentage = false;
            KeyRotateSpeed_UI.Formart = "0.00";
            KeyRotateSpeed_UI.SetData(Framework.I18nMgr.GetText("键盘旋转灵敏度"),
                genericSettings.KeyRotateSpeed.ModifyValue, 0.2f, 3.0f, (v) =>
                {
                    IsModify = true;
                    genericSettings.KeyRotateSpeed.SetModifyValue(v);
                });
            var otherSettings = Singleton<GameSettingManager>.Instance.GameSettings.OtherSettings;
            FPS_UI.SetData(Framework.I18nMgr.GetText("帧率"),
                otherSettings.ShowFPS.ModifyValue, (v) =>
                {
                    IsModify = true;
                    otherSettings.ShowFPS.SetModifyValue(v);
                });
            AutoSaveByDay.SetData(Framework.I18nMgr.GetText("按天自动保存"),
                otherSettings.AutoSaveByDay.ModifyValue,
                (v) =>
                {
                    IsModify = true;
                    otherSettings.AutoSaveByDay.SetModifyValue(v);
                });

            var audioSettings = Singleton<GameSettingManager>.Instance.GameSettings.AudioSettings;
            // All four volumes run from 0 to 1 and are shown as percentages.
            GlobalVolume_UI.IsPercentage = true;
            GlobalVolume_UI.SetData(Framework.I18nMgr.GetText("全局音量"), audioSettings.MainVolume.ModifyValue, 0f, 1f,
                (v) =>
                {
                    IsModify = true;
                    audioSettings.MainVolume.SetModifyValue(v);
                });
            musicVolume_UI.IsPercentage = true;
            musicVolume_UI.SetData(Framework.I18nMgr.GetText("音乐音量"), audioSettings.MusicVolume.ModifyValue, 0f,
                1f, (v) =>
                {
                    IsModify = true;
                    audioSettings.MusicVolume.SetModifyValue(v);
                });
            soundEffectVolume_UI.IsPercentage = true;
            soundEffectVolume_UI.SetData(Framework.I18nMgr.GetText("音效音量"), audioSettings.SoundEffectVolume.ModifyValue, 0f,
                1f, (v) =>
                {
                    IsModify = true;
                    audioSettings.SoundEffectVolume.SetModifyValue(v);
                });
            EnvirounmentSoundVolume_UI.IsPercentage = true;
            EnvirounmentSoundVolume_UI.SetData(Framework.I18nMgr.GetText("环境音量"),
                audioSettings.EnvirounmentVolume.ModifyValue, 0f,
                1f, (v) =>
                {
                    IsModify = true;
                    audioSettings.EnvirounmentVolume.SetModifyValue(v);
                });

            var languageSettings = Singleton<GameSettingManager>.Instance.GameSettings.LanguageSettings;
            // A copy of the supported languages is sorted by Language.Name in descending order,
            // because the comparer arguments are swapped.
            var supportedLanguageInfos = new List<ILanguageInfo>(Framework.I18nMgr.SupportedLanguageInfos);
            supportedLanguageInfos.Sort((l1, l2) => Comparer<string>.Default.Compare(l2.Language.Name, l1.Language.Name));
            // Stays -1 when the modify value matches no supported language, and -1 is then passed
            // to the switch as its selection.
            var languageIndex = -1;
            var languageNames = new List<string>();
            for (var i = 0; i < supportedLanguageInfos.Count; i++)
            {
                if (supportedLanguageInfos[i].Language == languageSettings.Language.ModifyValue)
                {
                    languageIndex = i;
                }

                languageNames.Add(supportedLanguageInfos[i].DisplayName);
            }

            Language_UI.SetData(Framework.I18nMgr.GetText("语言"), languageIndex, languageNames.ToArray(), (v) =>
            {
                IsModify = true;
                // The closure keeps the same sorted list, so the switch index maps back to the
                // language shown at that position; for example, with names "zh" and "en" sorted as
                // ["zh", "en"], index 1 selects "en".
                languageSettings.Language.SetModifyValue(supportedLanguageInfos[v].Language);
            });
            var _curTabPage = tabControl.GetCurrentSelectTab();
            // The current page's part refreshes its own rows alongside the built-in ones.
            if (_curTabPage is { TabPage: ISettingWindowPart part })
            {
                part.OnRefreshUI();
            }
            // Resyncs the last page so that the next OnSelectChanged compares against the page now
            // shown.
            lastTabPage = tabControl.GetCurrentSelectTab()?.TabPage;
            RefreshResetBtn();
        }

        /// <summary>
        /// Returns one label per resolution in list order, formatted as width x height, for example
        /// "1920 x 1080".
        /// </summary>
        private string[] GetResolutionStringList(List<Resolution> resolutions)
        {
            string[] re = new string[resolutions.Count];
            for (var i = 0; i < resolutions.Count; i++)
            {
                re[i] = string.Format("{0} x {1}", resolutions[i].width, resolutions[i].height);
            }

            return re;
        }
    }
}
