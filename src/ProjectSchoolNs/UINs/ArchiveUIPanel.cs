/*
 * Lists saved archives newest first and carries out load, overwrite and delete requests from a
 * detail panel. Awake routes the vertical view's selection to the detail panel, which shows the
 * first selected archive. OnEnable wires the detail panel's callbacks and rebuilds the list. Each
 * rebuild copies ArchiveMgr.ArchiveInfos into a reused buffer, sorts it, clears the selection and
 * shows the empty placeholder until something is selected again. AddNewArchive pushes a
 * SaveArchivePanel whose OnSaved callback triggers the same rebuild.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.UINs.ListViewNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ArchiveUIPanel : UIPanelBase
    {
        [SerializeField]
        private ArchiveElementUI archiveElementUIPrefab;

        [SerializeField]
        private ArchiveDetailPanel archiveDetailPanel;

        [SerializeField]
        private GameObject emptyArchivePanel;

        [SerializeField]
        private ArchiveVerticalView archiveVerticalView;

        /// <summary>
        /// Reused sort buffer, created on first rebuild and cleared on every later one.
        /// </summary>
        private System.Collections.Generic.List<IArchiveInfo> archiveInfos;

        private void Awake()
        {
            archiveVerticalView.OnSelectItems += OnSelectItems;
            archiveVerticalView.ListViewContext.SelectMode = SelectMode.Select;
        }

        private void OnSelectItems(System.Collections.Generic.IReadOnlyList<IArchiveInfo> data)
        {
            // An empty selection leaves the currently shown panel as it is.
            if (data == null || data.Count <= 0)
            {
                return;
            }

            // Only the first selected archive is shown in the detail panel.
            var archiveInfo = data[0];

            emptyArchivePanel.SetActive(false);
            archiveDetailPanel.gameObject.SetActive(true);
            archiveDetailPanel.SetArchive(archiveInfo);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Callbacks are assigned, not added, so enabling the panel again replaces them instead
            // of stacking them.
            archiveDetailPanel.OnClickLoad = LoadArchive;
            archiveDetailPanel.OnClickOverride = OverrideArchive;
            archiveDetailPanel.OnClickRemove = RemoveArchive;

            UpdateArchiveList();
        }

        private void UpdateArchiveList()
        {
            // The placeholder comes back because the selection is cleared below; the detail panel
            // reappears only on the next selection.
            ShowEmptyArchivePanel();

            archiveInfos ??= new System.Collections.Generic.List<IArchiveInfo>();
            archiveInfos.Clear();
            archiveInfos.AddRange(Framework.ArchiveMgr.ArchiveInfos);
            archiveInfos.Sort(SortArchives);

            archiveVerticalView.ListViewContext.ClearSelect();
            archiveVerticalView.SetCellComponentPrefab(archiveElementUIPrefab);
            archiveVerticalView.UpdateContents(archiveInfos);
        }

        private int SortArchives(IArchiveInfo x, IArchiveInfo y)
        {
            // Sorts by descending SaveTime. For x=100 and y=250 the result is Sign(150)=1, so y
            // comes first. Math.Sign keeps the result at -1, 0 or 1.
            return System.Math.Sign(y.SaveTime - x.SaveTime);
        }

        private void ShowEmptyArchivePanel()
        {
            emptyArchivePanel.SetActive(true);
            archiveDetailPanel.gameObject.SetActive(false);
        }

        private void LoadArchive(IArchiveInfo archiveInfo)
        {
            // A load is refused with a message box only when both versions parse and the save is
            // newer. If either version fails to parse, the load goes ahead.
            if (GameVersionUtil.TryConvert2Version(Application.version, out var currentVersion)
                && GameVersionUtil.TryConvert2Version(archiveInfo.GameVersion, out var saveVersion)
                && saveVersion > currentVersion)
            {
                var title = Framework.I18nMgr.GetText("警告");
                var content = Framework.I18nMgr.GetText("该存档版本高于当前游戏版本，无法读取！");
                CommonMessageBox.NewBox(title, content, (Sprite)null,
                    new System.Collections.Generic.List<CommonButton.CommonButtonConfig>
                    {
                        CommonButton.NewConfirmConfig(() => { }),
                    },
                    true, null, "CommonMessageBox", false, false, 99999f);
                return;
            }

            // The panel closes before the game load starts.
            CloseSelf();
            Singleton<GameManagerV2>.Instance.LoadGame(archiveInfo);
        }

        private void OverrideArchive(IArchiveInfo overrideArchive)
        {
            Singleton<GameManagerV2>.Instance.SaveGameTo(overrideArchive);
            // Rebuilding after the overwrite re-sorts the list by the new save time.
            UpdateArchiveList();
        }

        private void RemoveArchive(IArchiveInfo archive)
        {
            Framework.ArchiveMgr.DeleteArchive(archive);
            ShowEmptyArchivePanel();
            UpdateArchiveList();
        }

        public void AddNewArchive()
        {
            // The current archive's display name is used as the default save name.
            var archive = Framework.ArchiveMgr.CurArchive;

            var savePanel = Zennerix.ObjectTable.GetUIDataInstance("SaveArchivePanel",
                    UILayer.TopUI)
                .GetComponent<SaveArchivePanel>();

            UI_Main.Instance.PushState(savePanel);

            savePanel.Show(archive.Info.DisplayName);
            // Show only fills in the name. OnSaved runs later, when the save is confirmed, and
            // rebuilds this list.
            savePanel.OnSaved = OnSaved;
        }

        private void OnSaved()
        {
            UpdateArchiveList();
        }

        public override void OnPush()
        {
            base.OnPush();

            gameObject.SetActive(true);
        }

        public void CloseSelf()
        {
            // Without a UIModule instance there is no UI state stack, so the panel is just
            // deactivated.
            if (Module<UIModule>.Instance != null)
            {
                PopState();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
