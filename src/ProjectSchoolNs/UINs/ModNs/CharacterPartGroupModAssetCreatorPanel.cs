/*
 * Editor panel for creating a character part group mod asset, with a live, rotatable character
 * preview. OnInit wires widgets in two kinds: data handles that read from and write to the
 * Creator's name, portrait path and adaptive sex, and plain handles for pose and emote that only
 * change the preview drawer and never touch the asset. OnResetEdit hands the appearance to the
 * display sub panel through a getter/setter pair and redraws it. Update repositions and draws the
 * preview each frame. After saving, an icon is rendered from the appearance unless one was
 * supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.DrawNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CharacterPartGroupModAssetCreatorPanel : ModAssetEditPanelBase<CharacterPartGroupModAsset.Creator>,
        ICharacterAppearanceEditorPanel
    {
        [SerializeField] private Transform characterTrans;
        [SerializeField] private CharacterAppearanceDrawer drawer;
        [SerializeField] private InputFieldWidget nameWidget;
        [SerializeField] private TextureSelectorWidget portraitPathWidget;
        [SerializeField] private DropdownWidget adaptiveSexWidget;
        [SerializeField] private DropdownWidget poseWidget;
        [SerializeField] private DropdownWidget emoteWidget;
        [SerializeField] private CharacterDisplayEditSubPanel characterDisplayEditSubPanel;
        [SerializeField] private CharacterIconGenerator characterIconGenerator;

        private GraduationPhotoConfig graduationPhotoConfig;

        protected override void Awake()
        {
            base.Awake();
            // Binds a plain white texture to the global cloud-map shader property, so shaders
            // sampling it here read a uniform map rather than whatever the environment last bound.
            Shader.SetGlobalTexture(EnvironmentModule.CloudMapPropertyId, Texture2D.whiteTexture);
        }

        protected override void OnInit()
        {
            base.OnInit();
            // Must be loaded before the pose handle below, whose InitWidget reads poseConfig.
            graduationPhotoConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<GraduationPhotoConfig>();
            editSubPanels.Add(characterDisplayEditSubPanel);

            // The name is edited as plain text; each keystroke replaces Name with a fresh I18nText
            // built from that string.
            TakeDataHandle(nameWidget)?.ResetEdit((data, widget) => { widget.SetData(data.SerializeData.Name.Value); })
                .HandleWidget(w => { w.OnValueChanged += value => { data.SerializeData.Name = new I18nText(null, value); }; })
                .AddCompletedCheck();

            TakeDataHandle(portraitPathWidget)?.ResetEdit((data, widget) => { widget.SetData(data.PortraitPath, false); })
                .HandleWidget(w => { w.OnValueChanged += (_, value) => { data.PortraitPath = value; }; })
                .AddCompletedCheck();

            // Three fixed options map to Male, Female and Both; the selection is read back as the
            // enum value, not the index.
            TakeDataHandle(adaptiveSexWidget)
                ?.ResetEdit((data, widget) => { widget.SetDataByValue(data.SerializeData.AdaptiveSex, new List<ElementOptionData<AdaptiveSex>>() { new(AdaptiveSex.Male, FrameworkNs.Framework.I18nMgr.GetText("男")), new(AdaptiveSex.Female, FrameworkNs.Framework.I18nMgr.GetText("女")), new(AdaptiveSex.Both, FrameworkNs.Framework.I18nMgr.GetText("通用")) }); })
                .HandleWidget(w => { w.OnValueChanged += (widget, _) => { data.SerializeData.AdaptiveSex = widget.GetCurrentSelectValue<AdaptiveSex>(); }; })
                .AddCompletedCheck();

            // Pose is preview-only; poseConfig needs at least one entry, since index 0 is both the
            // initial selection and the first animation played.
            TakeHandle(poseWidget)
                ?.InitWidget(widget =>
                {
                    // Each option carries the pose's animation as its value, with the pose name
                    // and icon for display.
                    widget.SetData(0, graduationPhotoConfig.poseConfig.Select(pose => new ElementOptionData<PlayCharacterAnimation>(pose.aniamtion,
                        pose.poseName.GetText(),
                        pose.icon)).ToList());
                    drawer.SetAnimation(graduationPhotoConfig.poseConfig[0].aniamtion);
                })
                .HandleWidget(w =>
                {
                    w.OnValueChanged += (widget, _) =>
                    {
                        drawer.SetAnimation(widget.GetCurrentSelectValue<PlayCharacterAnimation>());
                    };
                });


            TakeHandle(emoteWidget)?
                .InitWidget(widget =>
                {
                    // Lists every value of the Emote enum, labelled through TextTable.
                    widget.SetData(0, Enum.GetValues(typeof(Zennerix.CharacterSystem.Emote)).Cast<Zennerix.CharacterSystem.Emote>().Select(t => new ElementOptionData<Zennerix.CharacterSystem.Emote>(t, TextTable.GetEmoteText(t))).ToList());
                    drawer.SetEmote(Zennerix.CharacterSystem.Emote.Normal);
                })
                .HandleWidget(w => { w.OnValueChanged += (widget, _) => { drawer.SetEmote(widget.GetCurrentSelectValue<Zennerix.CharacterSystem.Emote>()); }; });
        }

        protected override void OnResetEdit()
        {
            base.OnResetEdit();
            // The accessor closes over data, so edits made in the sub panel land directly in
            // data.Appearance; RefreshAppearance then redraws the preview.
            characterDisplayEditSubPanel.SetData(new CharacterDisplayEditContext()
            {
                AppearanceProp = new PropertyAccessor<Appearance>(() => data.Appearance, value => data.Appearance = value)
            });
            drawer.UpdateAppearance(data.Appearance);
        }

        /// <summary>
        /// Horizontal drag adds to the current yaw, e.g. RotationY 30 with offset.x 5 gives 35;
        /// vertical movement is ignored.
        /// </summary>
        public void RotateCharacterPreview(Vector2 offset)
        {
            drawer.UpdateTrans(characterTrans.position, drawer.RotationY + offset.x);
        }

        public void RefreshAppearance()
        {
            drawer.UpdateAppearance(data.Appearance);
        }

        /// <summary>
        /// Each frame the preview follows characterTrans's current position while keeping its
        /// rotation.
        /// </summary>
        private void Update()
        {
            drawer.UpdateTrans(characterTrans.position, drawer.RotationY);
            // Unscaled time keeps the preview animating even when Time.timeScale is 0.
            drawer.DrawCharacter(Time.unscaledDeltaTime);
        }

        protected override void AfterSaveModAsset()
        {
            base.AfterSaveModAsset();
            // Unity's object bool check treats a missing or destroyed widget as false; a valid
            // user-chosen icon is kept and no icon is generated.
            if (assetIconWidget && assetIconWidget.IsValidPath)
                return;
            var t = characterIconGenerator.GenIcon(data.Appearance);
            data.SaveIcon(t);
        }
    }
}
