/*
 * Fills an info widget from an I_GameContentSources: it stores the data through the base class,
 * then copies the source's icon, name and border colour into the image, text and border image.
 */
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class GameContentSourcesDataBlock : UIInfoWidget<I_GameContentSources>
    {
        public Image icon;
        public TextMeshProUGUI dlcName;
        public Image board;

        public override void SetData(I_GameContentSources data)
        {
            base.SetData(data);
            icon.sprite = data.GetIcon;
            dlcName.text = data.GetName;
            board.color = data.GetBoardColor;
        }
    }
}
