/*
 * Grid cell that shows one furniture's icon and name, highlights it when IsSelect is set, and
 * reports clicks to whoever assigned OnSelect.
 */
using System;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class SelectFurnitureItem : DataUIWidgetBase<FurnitureTemplateItem> 
    {
        public Button SelectBtn;
        public Image Icon;
        public TMP_Text NameTxt;
        public GameObject SelectGo;
        /// <summary>
        /// The owning panel assigns this; a click with no handler does nothing.
        /// </summary>
        public Action<SelectFurnitureItem> OnSelect;
        
        private void Awake()
        {
            if (SelectBtn)
            {
                SelectBtn.onClick.AddListener(Select);
            }
        }

        private void Select()
        {
            OnSelect?.Invoke(this);
        }

        protected override void RefreshUI(FurnitureTemplateItem data)
        {
            Icon.sprite = data.Furniture.icon;
            NameTxt.text = data.Furniture.GetFurnitureName();
            // The highlight follows IsSelect on every refresh, so it is cleared as well as set.
            SelectGo.SetActive(data.IsSelect);
        }
    }
}
