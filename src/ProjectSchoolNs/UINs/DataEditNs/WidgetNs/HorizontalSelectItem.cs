/*
 * List-view cell for one option of a horizontal selector. It shows the selected or unselected look
 * from its data, forwards clicks to the data's OnSelectItem, and leaves filling the label and icon
 * to the data's RefreshUI callback, which can call the SetData overloads here.
 */
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class HorizontalSelectItem: ListViewCell<HorizontalSelectItemData>
    {
        [SerializeField] private Button btn;
        [SerializeField]private GameObject noSelectGo;
        [SerializeField]private GameObject selectGo;
        [SerializeField]private TMP_Text labelTxt;
        [SerializeField]private Image iconImg;
        [SerializeField]private Image iconBgImg;
        [SerializeField] private GameObject emptyGo;
        [SerializeField] private GameObject contentGo;
        
        private void Awake()
        {
            // A click forwards the bound data object, so the handler can tell which item was
            // chosen.
            btn.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Data.OnSelectItem?.Invoke(Data);
        }

        private void UpdateDisplay()
        {
            // Unity null checks let a prefab leave these visuals unassigned.
            if (selectGo) selectGo.SetActive(Data.IsSelect);
            if (noSelectGo) noSelectGo.SetActive(!Data.IsSelect);
        }

        public void SetIsEmpty(bool isEmpty)
        {
            if (emptyGo)emptyGo.SetActive(isEmpty);
            if(contentGo)contentGo.SetActive(!isEmpty);
        }
        public void SetData(string text,Sprite icon = null)
        {
            if (labelTxt)labelTxt.text = text;
            if (iconImg)
            {
                iconImg.sprite = icon;
                // The Sprite converts to bool, hiding the icon image when no sprite is given.
                iconImg.gameObject.SetActive(icon);
            }
        }
        public void SetData(string text,Sprite icon,Sprite bg)
        {
            if (labelTxt)labelTxt.text = text;
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
            if (iconBgImg)
            {
                iconBgImg.sprite = bg;
                iconBgImg.gameObject.SetActive(icon);
            }
        }

        protected override void OnSetData(HorizontalSelectItemData data)
        {
            // Selection visuals are updated before RefreshUI, which can then adjust the cell
            // further.
            UpdateDisplay();
            data.RefreshUI?.Invoke(data,this);
        }
    }
}
