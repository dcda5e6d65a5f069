/*
 * Shows one exhibited furniture instance as its icon and exhibit points, and focuses that instance
 * when clicked.
 */
namespace ProjectSchoolNs.UINs
{
    using ProjectSchoolNs.UtilitiesNs;
    using ProjectSchoolNs.WorldNs;
    using UnityEngine;
    using UnityEngine.UI;

    public class ExhibitionItemUIWidget : DataUIWidgetBase<FurnitureInstance>
    {
        [SerializeField]
        Image iconImg;

        [SerializeField]
        TMPro.TMP_Text pointTxt;

        [SerializeField]
        Button btn;

        private void Awake()
        {
            if (btn)
            {
                btn.onClick.AddListener(this.OnClick);
            }
        }

        private void OnClick()
        {
            // Clicking before any data is set does nothing.
            if (GenericData is null)
            {
                return;
            }
            GenericData.Focus();
        }

        protected override void RefreshUI(FurnitureInstance data)
        {
            // Null data returns early and leaves the previous icon and text in place.
            if (data is null)
            {
                return;
            }

            this.iconImg.sprite = data.furniture.icon;
            this.pointTxt.text = TextUtil.AddOrMinus(data.furniture.ExhibitsPoint);
        }
    }
}
