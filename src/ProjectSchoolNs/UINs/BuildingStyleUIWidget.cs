/*
 * Grid cell for building styles. It shows the style's icon, selects its own cell when the optional
 * button is clicked, and supplies a red-point node, a guide alias and hover tips. Null data defers
 * the alias and red point to the base class and leaves the icon unchanged.
 */
using Zennerix.Map.Object;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class BuildingStyleUIWidget : DataUIWidgetBase<BuildingStyleV2>
    {
        [SerializeField]
        protected Image styleImage;

        [SerializeField]
        protected Button selectButton;

        private void Awake()
        {
            // The button is optional; without one, the cell is not wired for selection here.
            if (selectButton)
            {
                selectButton.onClick.AddListener(SelectCell);
            }
        }

        protected override bool TryGetRedPoint(BuildingStyleV2 data, out string nodeFullName)
        {
            if (data == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }

            // For example, ID 12 maps to "Build.Building.12", beneath the "Build.Building" node
            // that BuildingTabPage registers.
            nodeFullName = $"Build.Building.{data.ID}";
            return true;
        }

        protected override bool TryGetAlias(BuildingStyleV2 data, out string alias, out GameObject go)
        {
            if (data == null)
            {
                return base.TryGetAlias(data, out alias, out go);
            }

            alias = $"建筑样式_{data.ID}";
            go = gameObject;
            return true;
        }

        /// <summary>
        /// Returning true turns tips on, so GetTipsData supplies their content.
        /// </summary>
        protected override bool Tipsable => true;

        /// <summary>
        ///     获取UI的tips的内容/预制体
        /// </summary>
        protected override GameObject GetTipsData()
        {
            // The tips instance comes from the object table on the middle UI layer and is filled
            // with this cell's current data.
            var component =
                Zennerix.ObjectTable.GetUIDataInstanceComponment<BuidingStyleDetialTips>("", UILayer.MiddleUI);
            component.SetData(GenericData);
            return component.gameObject;
        }

        protected override void RefreshUI(BuildingStyleV2 data)
        {
            if (data == null)
            {
                // Null data keeps whatever sprite the image already shows.
                return;
            }

            this.styleImage.sprite = data.icon;
        }
    }
}
