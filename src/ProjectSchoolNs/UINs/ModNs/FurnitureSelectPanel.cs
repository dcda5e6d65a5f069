/*
 * Shows all furniture returned by the unlocked-DLC filter in a grid, lets the user narrow it by
 * name through the search box, and reports the chosen furniture's id. SetData must be called to
 * fill the grid; picking a cell passes its id to the stored callback and then pops the panel.
 */
using System;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.UINs.ModNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class FurnitureSelectPanel : UIPanelBase
    {
        [SerializeField]
        private GridView gridView;
        [SerializeField]
        private TMP_InputField searchInput;
        
        /// <summary>
        /// Receives the chosen furniture id; each SetData call replaces it.
        /// </summary>
        public Action<long> OnConfirm;

        protected override void Awake()
        {
            base.Awake();
            if (searchInput)
            {
                searchInput.onValueChanged.AddListener(OnSearchChanged);
            }
        }

        private void OnSearchChanged(string value)
        {
            gridView.SetSearchString(value, true);
        }

        public void SetData(long currentSelect, Action<long> onConfirm)
        {
            OnConfirm = onConfirm;
            
            // Setting OnSelect on each cell is what routes a click back to OnSelectItem; cells of
            // any other type get no handler.
            gridView.InitCells(cell =>
            {
                if (cell is SelectFurnitureItem selectFurnitureItem)
                {
                    selectFurnitureItem.OnSelect = OnSelectItem;
                }
            });
            
            // IsSelect is true only where the furniture Id equals currentSelect; for example,
            // currentSelect 12 highlights just the furniture whose Id is 12.
            var datas = Singleton<FurnitureAssetTable>.Instance.FilterUnlockDlcFurnitures(
                    // 过滤任何种类的家具
                    null)
                .Select(t=>new FurnitureTemplateItem()
                {
                    IsSelect = currentSelect == t.Id,
                    Furniture = t
                }).ToList();
            gridView.UpdateContents(datas);
        }

        private void OnSelectItem(SelectFurnitureItem obj)
        {
            // The callback fires before PopState, with the id of the item the clicked cell was
            // showing.
            OnConfirm?.Invoke(obj.GenericData.Furniture.Id);
            PopState();
        }
    }
}
