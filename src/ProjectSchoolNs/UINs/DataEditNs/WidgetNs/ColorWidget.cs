/*
 * Color editor that stores each color picked in the selector as its data, notifies listeners, and
 * always reports itself as valid and configured.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    /// <summary>
    /// 颜色编辑的小部件
    /// </summary>
    public class ColorWidget : BaseWidget<Color>
    {
        [SerializeField]private ColorSelecter colorSelecter;
        private void OnColorChanged(Color color)
        {
            data = color;
            NotifyValueChanged();
        }
        
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="data">数据</param>
        public override void SetData(Color data)
        {
            base.SetData(data);
            // Re-initialising the selector with OnColorChanged routes every later pick back into
            // data.
            colorSelecter.Init(null, data, null, OnColorChanged);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }
    }
}
