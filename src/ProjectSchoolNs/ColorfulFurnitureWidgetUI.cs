/*
 * Settings widget for a ColorfulFurniture: it seeds a color picker with the furniture's current
 * color and passes each picked color to SetColor.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ColorfulFurnitureWidgetUI : FurnitureBehaviourUI
    {
        public ColorSelecter colorSelecter;
        /// <summary>
        /// Casts data, so it throws if data is another behaviour type.
        /// </summary>
        public ColorfulFurniture current => (ColorfulFurniture)data;
        public override void SetData(FurnitureBehaviour data)
        {
            base.SetData(data);
            var curcolor = current.currentColor;
            colorSelecter.Init(Framework.I18nMgr.GetText("家具颜色"), current.currentColor, null, OnColorChanged);
            colorSelecter.SetColor(curcolor, false);
            colorSelecter.onColorChanged += OnColorChanged;
        }

        private void OnColorChanged(Color obj)
        {
            current.SetColor(obj);
        }
    }

}
