/*
 * Tips block for a game item that shows the item's icon, the goods background colour and an
 * optional name label. The hover tip is the item name.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;

public class TechnologyGameItemBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;
    GameItem current;
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        if (current != null)
        {
            return TipsUtility.GetTextTips(current.GetName());
        }
        // Returns null until SetData has received a non-null item.
        return null;
    }

    public void SetData(GameItem item)
    {
        // A null item returns early and leaves the earlier item, icon and name in place.
        if (item == null) return;
        current = item;
        this.icon.sprite = item.Icon;
        typeBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_goods;
        if (nameText)
        {
            nameText.text = item.GetName();
        }
    }
}
