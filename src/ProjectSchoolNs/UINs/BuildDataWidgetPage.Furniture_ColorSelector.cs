/*
 * A style control that picks a color and stores it as the selection index: the int index holds the
 * color packed as ARGB32. SetIndex unpacks an index into the picker, and picker changes are packed
 * back and reported through OnSelectOption.
 */
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FurnitureColorSelector : FurnitureStyleElementUI
    {
        public TextMeshProUGUI title;

        public Color currentColor;
        public ColorSelecter colorSelecter;

        private new ColorfulStyle element => (ColorfulStyle)data;

        public override void SetIndex(int index)
        {
            // The int is reinterpreted as uint, so any color with alpha above 127, such as alpha
            // 255, arrives as a negative index.
            currentColor = UnityExtensions.ColorUtilities.FromARGB32((uint)index);
            colorSelecter.SetColor(currentColor);
        }

        public override void SetData(FurnitureStyleElement data)
        {
            base.SetData(data);
            if (data == null)
            {
                return;
            }

            title.text = data.EmelemntName.GetText();
            // The picker is set up with currentColor and then switched to the element's default
            // color.
            colorSelecter.Init(data.EmelemntName.GetText(), currentColor);
            colorSelecter.SetColor(element.defultColor);
            colorSelecter.onColorChanged += c =>
            {
                var color = UnityExtensions.ColorUtilities.ToARGB32(c);
                OnSelectOption((int)color);
            };
        }
    }
}
