/*
 * A style control that offers a SelectionElement's choices as a dropdown of icons with empty text;
 * the dropdown index is the selection index reported through OnSelectOption.
 */
using ProjectSchoolNs.WorldNs;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class FurnitureStyleSelector : FurnitureStyleElementUI
    {
        public TextMeshProUGUI title;
        public TMP_Dropdown dd;

        private new SelectionElement element => (SelectionElement)data;

        public override void SetData(FurnitureStyleElement data)
        {
            base.SetData(data);
            if (data == null)
            {
                return;
            }

            title.text = data.EmelemntName.GetText();
            
            var options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
            // One option is built per choice in order, so option i shows GetIcon(i).
            for (var i = 0; i < element.GetCount(); i++)
            {
                var tmp_OptionData = new TMP_Dropdown.OptionData();
                tmp_OptionData.image = element.GetIcon(i);
                tmp_OptionData.text = "";
                options.Add(tmp_OptionData);
            }

            dd.ClearOptions();
            dd.AddOptions(options);
            // The old listeners are removed so that repeated SetData calls leave exactly one
            // handler on the dropdown.
            dd.onValueChanged.RemoveAllListeners();
            dd.onValueChanged.AddListener(OnSelectOption);
        }

        public override void SetIndex(int index)
        {
            // Setting TMP_Dropdown.value to a different index raises onValueChanged, so SetIndex
            // also reports the index through OnSelectOption.
            dd.value = index;
        }
    }
}
