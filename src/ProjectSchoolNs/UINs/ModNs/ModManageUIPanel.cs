/*
 * Lists all mods known to the ModManager in a vertical view and shows the details of the selected
 * one. Each time the panel is enabled it reloads the mod list, clears the selection and shows the
 * empty placeholder. Selecting an item swaps the placeholder for the detail panel filled with that
 * mod.
 */
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs.ListViewNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModManageUIPanel : UIPanelBase
    {
        private List<IMod> mods = new();

        [SerializeField] private GameObject emptyModPanel;
        [SerializeField] private ModDetailPanel ModDetailPanel;
        [SerializeField] private ModVerticalView modVerticalView;
        [SerializeField] private ModElementUI modElementUIPrefab;

        protected override void Awake()
        {
            base.Awake();

            modVerticalView.OnSelectItems += OnSelectItems;
            // Sets the list's selection mode to Select, which is the mode OnSelectItems is
            // subscribed under.
            modVerticalView.ListViewContext.SelectMode = SelectMode.Select;
        }

        private void OnSelectItems(System.Collections.Generic.IReadOnlyList<object> data)
        {
            // A null or empty selection leaves the panels as they are.
            if (data is null || data.Count <= 0)
                return;

            // Only the first selected item is shown, and it is cast to IMod.
            var userTopicPostInfo = (IMod)data[0];

            emptyModPanel.SetActive(false);
            ModDetailPanel.gameObject.SetActive(true);
            ModDetailPanel.SetMod(userTopicPostInfo);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The detail panel stays hidden until an item is selected.
            ModDetailPanel.gameObject.SetActive(false);

            UpdateMods();
        }

        private void UpdateMods()
        {
            ShowEmptyModPanel();

            mods.Clear();
            Singleton<ModManager>.Instance.GetMods(mods);

            // The selection is cleared before the new contents arrive, so no earlier selection
            // carries over to the reloaded list.
            modVerticalView.ListViewContext.ClearSelect();
            modVerticalView.SetCellComponentPrefab(modElementUIPrefab);
            modVerticalView.UpdateContents(mods);
        }

        private void ShowEmptyModPanel()
        {
            emptyModPanel.SetActive(true);
            ModDetailPanel.gameObject.SetActive(false);
        }
    }
}
