/*
 * UI panel block that fills its two text fields from a furniture instance's name and score.
 */
using ProjectSchoolNs.WorldNs;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class FurnitureDataBlock : UIPanelBase
    {
        public TextMeshProUGUI ElementName_txt;
        public TextMeshProUGUI ElementCount_txt;

        private void SetData(FurnitureInstance instance)
        {
            ElementName_txt.text = instance.PlaceableBase.GetFurnitureName();
            // The format '+#;-#;' shows 5 as "+5" and -3 as "-3", and shows 0 as empty text.
            ElementCount_txt.text = instance.Score.ToString("+#;-#;");
        }
    }
}
