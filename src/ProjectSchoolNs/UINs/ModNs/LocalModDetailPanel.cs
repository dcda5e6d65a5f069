/*
 * Shows a local mod's details and lists its assets, with buttons to delete the mod, create, edit,
 * clone or delete assets, open its folder, upload it and edit it. Awake wires the buttons and list
 * callbacks once, and SetMod reloads the asset holder and refills the list. Most actions open
 * another panel under the parent of the StartMainPanel and subscribe to its completion, or act
 * through ModManager. On success they call Refresh and raise the matching event with the local
 * mod. Deleting the mod only asks for confirmation and raises OnDeleteMod; the removal itself is
 * left to subscribers.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Visibility = UnityEngine.UIElements.Visibility;
using ModManager = ProjectSchoolNs.ModNs.ModManager;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class LocalModDetailPanel : ModDetailPanel
    {
        [SerializeField] private Button deleteModBtn;
        [SerializeField] private Button createAssetBtn;
        [SerializeField] private Button openFolderBtn;
        [SerializeField] private Button uploadBtn;

        [SerializeField] private Button editModBtn;

        [SerializeField] private ModVerticalView modAssetView;
        [SerializeField] private ModAssetElementUI modElementUIPrefab;

        /// <summary>
        /// Null when SetMod gets an IMod that is not a LocalMod; the events and child panels then
        /// receive null.
        /// </summary>
        private LocalMod localMod;

        private SimpleElementContainer<ModChannelElementUI> channels;
        /// <summary>
        /// Reused buffer that the asset holder fills on each SetMod.
        /// </summary>
        private readonly List<ModAssetInfo> modAssetInfos = new List<ModAssetInfo>();

        public Action<LocalMod> OnDeleteMod;
        public Action<LocalMod> OnEditedMod;
        public Action<LocalMod, IModAsset> OnCreatedAsset;
        public Action<LocalMod, IModAsset> OnEditedAsset;
        public Action<LocalMod, IModAsset> OnDeleteAsset;

        protected override void Awake()
        {
            base.Awake();
            deleteModBtn.onClick.AddListener(DeleteMod);
            createAssetBtn.onClick.AddListener(CreateAsset);
            openFolderBtn.onClick.AddListener(OpenFolder);
            uploadBtn.onClick.AddListener(OpenUploadModPanel);
            editModBtn.onClick.AddListener(EditMod);
            modAssetView.InitCells(InitCell);
            modAssetView.ListViewContext.OnAfterUpdateContent += AfterUpdateContent;
            modAssetView.ListViewContext.SelectMode = SelectMode.Select;
        }

        /// <summary>
        /// Runs after a cell is bound. The edit button shows only when ModManager has a non-hidden
        /// edit-panel config for the asset's type, and delete always shows.
        /// </summary>
        private void AfterUpdateContent(IListViewCell cell)
        {
            if (cell is not ModAssetElementUI modUI) return;
            var assetType = modUI.GenericData.Metadata.Description.Type;
            if (Singleton<ModManager>.Instance.ModAssetEditPanelDict.TryGetValue(assetType, out var panelConfig))
                modUI.SetEditVisibility(!panelConfig.Hide);
            else
                modUI.SetEditVisibility(false);
            modUI.SetDeleteVisibility(true);
        }

        /// <summary>
        /// Registered through InitCells, so handlers are attached when cells are set up rather than
        /// on every rebind.
        /// </summary>
        private void InitCell(IListViewCell cell)
        {
            if (cell is ModAssetElementUI modUI)
            {
                modUI.OnClickEdit += ClickEditAsset;
                modUI.OnClickClone += ClickCloneAsset;
                modUI.OnClickDelete += ClickDeleteAsset;
            }
        }

        public override void SetMod(IMod mod)
        {
            base.SetMod(mod);
            this.localMod = mod as LocalMod;

            // Cleared before filling so assets from a previously shown mod don't accumulate.
            modAssetInfos.Clear();
            // Refreshing before GetAllAssetInfo makes the list read the holder's updated state.
            mod.AssetHolder.Refresh();
            mod.AssetHolder.GetAllAssetInfo(modAssetInfos);

            // Clearing selection first keeps a selection from the previous mod from carrying over
            // to the new contents.
            modAssetView.ListViewContext.ClearSelect();
            modAssetView.SetCellComponentPrefab(modElementUIPrefab);
            modAssetView.UpdateContents(modAssetInfos);
        }

        private void DeleteMod()
        {
            var content = Framework.I18nMgr.GetText("确定删除模组吗？删除后数据将不可恢复");
            // Confirm uses the negative style and raises OnDeleteMod; cancel is the positive
            // button and does nothing.
            CommonMessageBox.NewBox("", content, "", new List<CommonButton.CommonButtonConfig>
            {
                CommonButton.NewConfigNegative(Framework.I18nMgr.GetText("确定"), () => { OnDeleteMod?.Invoke(localMod); }),
                CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("取消")),
            });
        }


        private void CreateAsset()
        {
            // FindObjectOfType yields null when no StartMainPanel exists, and the ?. then passes a
            // null parent.
            var bodyTransform = FindObjectOfType<StartMainPanel>()?.transform.parent;
            var createPanel = Singleton<UIManager>.Instance.PushPanel<ModAssetCreatePanel>(
                new UIPanelContext<ModAssetCreatePanel>("ModAssetCreatePanel", bodyTransform));
            createPanel.SetData(this.mod);

            createPanel.OnCreateAsset += (modAsset) =>
            {
                Refresh();
                OnCreatedAsset?.Invoke(localMod, modAsset);
            };
        }

        private void EditMod()
        {
            var bodyTransform = FindObjectOfType<StartMainPanel>()?.transform.parent;
            var createPanel = Singleton<UIManager>.Instance.PushPanel<ModEditPanel>(
                new UIPanelContext<ModEditPanel>(nameof(ModEditPanel), bodyTransform));
            createPanel.SetData(localMod);
            createPanel.OnEdited += (mod) =>
            {
                Refresh();
                OnEditedMod?.Invoke(localMod);
            };
        }

        private void OpenUploadModPanel()
        {
            var bodyTransform = FindObjectOfType<StartMainPanel>()?.transform.parent;
            var uploadModPanel = Singleton<UIManager>.Instance.PushPanel<UploadModPanel>(
                new UIPanelContext<UploadModPanel>(nameof(UploadModPanel), bodyTransform));
            uploadModPanel.SetData(localMod);
            // Assignment replaces any earlier OnUpload handler, unlike the += subscriptions on the
            // other panels.
            uploadModPanel.OnUpload = Refresh;
        }

        private void OpenFolder()
        {
            ModCreatorPanel.instance.OpenModFloader(localMod);
        }

        private void ClickEditAsset(IModAsset modAsset)
        {
            var assetType = modAsset.Metadata.Description.Type;
            // List cells hold ModAssetInfo entries, so the full asset is fetched from the holder
            // before the editor opens; a non-ModAssetInfo argument becomes null here.
            modAsset = mod.AssetHolder.GetAsset(modAsset as ModAssetInfo);
            if (Singleton<ModManager>.Instance.TryOpenModAssetEdit(mod, modAsset, assetType,
                    false, out var modAssetEditPanel))
            {
                modAssetEditPanel.OnEditedAsset += (asset) =>
                {
                    Refresh();
                    // Reports the asset that was opened, not the asset passed to the callback.
                    OnEditedAsset?.Invoke(localMod, modAsset);
                };
            }
        }

        private void ClickCloneAsset(IModAsset modAsset)
        {
            var assetType = modAsset.Metadata.Description.Type;
            modAsset = mod.AssetHolder.GetAsset(modAsset as ModAssetInfo);
            // Same flow as editing, but passes true for the clone flag of TryOpenModAssetEdit.
            if (Singleton<ModManager>.Instance.TryOpenModAssetEdit(mod, modAsset, assetType,
                    true, out var modAssetEditPanel))
            {
                modAssetEditPanel.OnEditedAsset += (asset) =>
                {
                    Refresh();
                    // Reports the source asset, not the callback's asset, which may be the clone.
                    OnEditedAsset?.Invoke(localMod, modAsset);
                };
            }
        }

        private void ClickDeleteAsset(IModAsset modAsset)
        {
            var ok = Singleton<ModManager>.Instance.TryRemoveModAsset(mod, modAsset);
            // Refresh and OnDeleteAsset run only when ModManager reports the removal succeeded.
            if (ok)
            {
                Refresh();
                OnDeleteAsset?.Invoke(localMod, modAsset);
            }
        }
    }
}
