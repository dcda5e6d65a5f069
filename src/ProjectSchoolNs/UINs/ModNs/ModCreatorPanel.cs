/*
 * Lists the locally edited mods, keeps one of them shown in a detail panel, and opens the editor
 * to create new ones. UpdateMods rebuilds the list from ModManager's local mod editor and decides
 * which mod to select. It runs on enable, after creation and after deletion. The detail panel
 * reports edits and deletions back through callbacks set in Awake, and a static field exposes the
 * most recently awakened panel.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModCreatorPanel : UIPanelBase
    {
        public static ModCreatorPanel instance;

        [SerializeField] private ModVerticalView modVerticalView;
        [SerializeField] private GameObject emptyModPanel;
        [SerializeField] private LocalModDetailPanel ModDetailPanel;
        [SerializeField] private ModElementUI modElementUIPrefab;
        public Button CreateModBtn;
        public GameObject uploadMask;

        private List<LocalMod> mods = new List<LocalMod>();

        protected override void Awake()
        {
            instance = this;
            base.Awake();
            modVerticalView.OnSelectItems += OnSelectItems;
            modVerticalView.ListViewContext.SelectMode = ListViewNs.SelectMode.Select;
            CreateModBtn.onClick.AddListener(OpenCreateModPanel);
            ModDetailPanel.OnDeleteMod = DeleteMod;
            ModDetailPanel.OnEditedMod =
                mod => { modVerticalView.UpdateContents(this.mods); };
        }

        private void OpenCreateModPanel()
        {
            Transform parent = null;
            var startMainPanel = FindObjectOfType<StartMainPanel>();
            // The is-not-null test together with Unity's bool conversion skips a destroyed
            // StartMainPanel; without one, the parent stays null.
            if (startMainPanel is not null && startMainPanel)
            {
                parent = startMainPanel.transform.parent;
            }

            var editPanel = Singleton<UIManager>.Instance.PushPanel<ModEditPanel>(
                new UIPanelContext<ModEditPanel>("ModEditPanel", parent));
            editPanel.OnEdited += OnEditedMod;

            // Passing null opens the editor with no existing mod; when it reports an edit,
            // UpdateMods selects the edited mod.
            editPanel.SetData(null);
        }

        private void OnEditedMod(LocalMod mod)
        {
            UpdateMods(mod);
        }

        private void OnSelectItems(IReadOnlyList<object> data)
        {
            // Only the first selected item is used, and an empty selection changes nothing.
            if (data == null || data.Count <= 0) return;
            var modInfo = (LocalMod)data[0];
            SelectMod(modInfo);
        }

        private void SelectMod(LocalMod modInfo)
        {
            if (modInfo is null)
            {
                emptyModPanel.SetActive(true);
                ModDetailPanel.gameObject.SetActive(false);
            }
            else
            {
                emptyModPanel.SetActive(false);
                ModDetailPanel.gameObject.SetActive(true);
                ModDetailPanel.SetMod(modInfo);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ModDetailPanel.gameObject.SetActive(false);
            UpdateMods();
        }

        /// <param name="mod">强制显示该mod</param>
        public void UpdateMods(LocalMod mod = null)
        {
            // Unity's bool check returns early once this panel has been destroyed, since callbacks
            // such as OnEdited can still arrive afterwards.
            if (!this)
            {
                return;
            }

            this.mods.Clear();
            this.mods.AddRange(Singleton<ModManager>.Instance.LocalModEditor.LocalMods);
            modVerticalView.ListViewContext.ClearSelect();
            modVerticalView.SetCellComponentPrefab(modElementUIPrefab);
            modVerticalView.UpdateContents(this.mods);

            LocalMod found = null;
            int index = -1;
            // Selection order is the passed mod if the rebuilt list contains it (IndexOf uses
            // equality), else the first mod when the detail panel shows none, else the mod with
            // the same Location as the shown one. For example, with three mods and the detail
            // panel showing the one now at index 2, the view jumps to index 2. If that mod is
            // gone, the empty panel appears.
            if (mod is not null)
            {
                index = this.mods.IndexOf(mod);
                if (index >= 0)
                {
                    found = mod;
                }
            }
            else if (ModDetailPanel.mod is null)
            {
                if (mods.Count > 0)
                {
                    found = mods[0];
                    index = 0;
                }
            }
            else
            {
                index = this.mods.FindIndex(t => t.Location == ModDetailPanel.mod.Location);
                if (index >= 0)
                {
                    found = mods[index];
                }
            }

            if (found is not null)
            {
                emptyModPanel.SetActive(false);
                ModDetailPanel.gameObject.SetActive(true);
                modVerticalView.JumpTo(index, true);
                SelectMod(found);
            }
            else
            {
                ModDetailPanel.gameObject.SetActive(false);
                emptyModPanel.SetActive(true);
            }
        }

        public void DeleteMod(LocalMod mod)
        {
            Singleton<ModManager>.Instance.RemoveMod(mod);
            // Clearing the detail panel's mod makes UpdateMods fall back to selecting the first
            // remaining mod.
            ModDetailPanel.mod = null;
            UpdateMods();
        }

        public void OpenModFloader(LocalMod mod)
        {
            Application.OpenURL(mod.Folder);
        }
    }
}
