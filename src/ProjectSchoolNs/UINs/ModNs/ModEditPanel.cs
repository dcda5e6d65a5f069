/*
 * Edits an existing local mod or creates a new one, depending on whether data is null when editing
 * starts. OnResetEdit fills the widgets. Name and description edits go into a working ModDescData
 * that holds text per language, while the language dropdown chooses which entry the two text
 * fields show and write. OnConfirm creates the mod if needed, writes the widget values into its
 * metadata and saves it. It then fires the create or save callback and OnEdited, and closes the
 * panel.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.UtilitiesNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 模组编辑面板
    /// </summary>
    public class ModEditPanel : DataEditPanelBase<ModFrameworkNs.LocalMod>
    {
        [SerializeField] private TMP_Text titleTxt;
        [SerializeField] private TextureSelectorWidget iconWidget;
        [SerializeField] private DropdownWidget languageWidget;
        [SerializeField] private InputFieldWidget nameWidget;
        [SerializeField] private InputFieldWidget descWidget;
        [SerializeField] private InputFieldWidget authorWidget;
        [SerializeField] private InputFieldWidget websideWidget;
        [SerializeField] private InputFieldWidget versionWidget;

        /// <summary>
        /// A working copy of the per-language names and descriptions. For an existing mod it is
        /// cloned, so edits reach the mod only when OnConfirm assigns it.
        /// </summary>
        private ModDescData modDescData;

        public Action<ModFrameworkNs.LocalMod> OnCreate;
        public Action<ModFrameworkNs.LocalMod> OnSave;
        public Action<ModFrameworkNs.LocalMod> OnEdited;

        protected override void Awake()
        {
            base.Awake();
            // Collects the widgets under this transform into the base container before the change
            // handlers below are attached.
            baseWidgetContainer.Collect(transform);
            languageWidget.OnValueChanged += OnLanguageChanged;
            nameWidget.OnValueChanged += OnNameChanged;
            descWidget.OnValueChanged += OnDescChanged;
        }

        private void OnDescChanged(string obj)
        {
            // The dropdown index is cast straight to ModLanguageType. This works only because the
            // options are built from Enum.GetNames in the enum's own order.
            modDescData.SetDesc((ModLanguageType)languageWidget.CurrentSelectIndex, obj);
        }

        private void OnNameChanged(string obj)
        {
            modDescData.SetName((ModLanguageType)languageWidget.CurrentSelectIndex, obj);
        }

        private void OnLanguageChanged(DropdownWidget widget, int selectedIndex)
        {
            // Switching language loads that language's stored name and description into the
            // fields. Text already typed for the previous language stays in modDescData.
            nameWidget.SetData(modDescData.GetName((ModLanguageType)selectedIndex));
            descWidget.SetData(modDescData.GetDesc((ModLanguageType)selectedIndex));
        }

        protected override void OnResetEdit()
        {
            titleTxt.text = data != null ? Framework.I18nMgr.GetText("编辑模组") : Framework.I18nMgr.GetText("创建模组");

            // A null data means creating a mod. In that case the title reads "创建模组" and the
            // descriptions start empty.
            modDescData = data == null ? new ModFrameworkNs.Publish.ModDescData() : data.GenericMetadata.Desc.Clone();

            iconWidget.IsOptional = true;
            // The icon is looked for as Icon.png in the mod folder. When creating, the path is
            // empty, File.Exists returns false and the widget gets null.
            var iconPath = data == null ? "" : Path.Combine(data.Folder, "Icon.png");
            iconWidget.SetData(File.Exists(iconPath) ? iconPath : null);

            var language = Singleton<ModManager>.Instance.GameContext.LocalizationContext.LanguageType;
            languageWidget.IsOptional = true;
            // The dropdown starts on the game's current language. Each ModLanguageType name
            // becomes one option.
            languageWidget.SetData((int)language, Enum.GetNames(typeof(ModLanguageType)).Select(t => new ElementOptionData<string>(t)).ToList());
            nameWidget.IsOptional = false;
            nameWidget.SetData(modDescData.GetName(language));

            descWidget.IsOptional = true;
            descWidget.SetData(modDescData.GetDesc(language));

            authorWidget.IsOptional = false;
            authorWidget.SetData(data?.GenericMetadata.Author);
            websideWidget.IsOptional = true;
            websideWidget.SetData(data?.GenericMetadata.Website);

            versionWidget.IsOptional = false;
            // A new mod starts at version "0.0.1".
            versionWidget.SetData(data==null ? "0.0.1" : data.GenericMetadata.Version);
        }

        protected override void OnConfirm()
        {
            var isCreate = false;
            var modEditor = Singleton<ModManager>.Instance.LocalModEditor;
            if (data == null)
            {
                isCreate = true;
                // A new mod is created with a fresh UID, named by its description in the game's
                // current language, and stored in data. Everything below then treats it like an
                // existing mod.
                data = modEditor.CreateMod(ModLocation.CreateUID(), modDescData.GetName(Singleton<ModManager>.Instance.GameContext.LocalizationContext.LanguageType));
            }

            // All edited metadata and the icon path are written before Save, so the saved mod
            // includes them.
            data.GenericMetadata.Desc = modDescData;
            data.GenericMetadata.Website = websideWidget.Input;
            data.GenericMetadata.Author = authorWidget.Input;
            data.GenericMetadata.Version = versionWidget.Input;
            data.SetIcon(iconWidget.CurrentPath);

            // OnCreate fires only for a new mod and OnSave only for an existing one. OnEdited
            // fires in both cases, after the ModManager has been told about the edit.
            data.Save();
            if (isCreate)
            {
                OnCreate?.Invoke(data);
            }
            else
            {
                OnSave?.Invoke(data);
            }
            Singleton<ModManager>.Instance.EditedModAsset(data);

            if (isCreate)
            {
                // A newly created mod is also set up in the mod runner.
                Singleton<ModManager>.Instance.ModRunner.Setup(data.Location);
            }
            OnEdited?.Invoke(data);
            // Closes the panel after every callback has run.
            PopState();
        }
    }
}
