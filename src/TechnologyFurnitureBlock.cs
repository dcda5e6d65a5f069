/*
 * Tips block that shows a placeable, a furniture group or a building style. Each setter fills the
 * icon and optional name and picks a background colour. Placeables get the furniture colour;
 * groups and styles get the building-style colour. The hover tip uses the placeable first, then
 * the style.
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

public class TechnologyFurnitureBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;
    PlaceableBase current;
    FurnitureIdGroup currentGroup;
    Zennerix.Map.Object.BuildingStyleV2 currentStyle;
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        if (current != null)
        {
            return TipsUtility.GetTextTips(current.GetFurnitureName());
        }
        if (currentStyle != null)
        {
            return TipsUtility.GetTextTips(currentStyle.GetStyleName());
        }
        // A block set only through the group overload returns null here, because currentGroup is
        // not consulted.
        return null;
    }

    public void SetData(PlaceableBase item)
    {
        current = item;
        this.icon.sprite = item.icon;
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_furniture;
        if (nameText)
        {
            nameText.text = item.GetFurnitureName();
        }
    }

    /// <summary>
    /// Uses the group's BoxIcon and group name text, with the building-style background colour.
    /// </summary>
    public void SetData(FurnitureIdGroup item)
    {
        currentGroup = item;
        this.icon.sprite = item.BoxIcon;
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_buildingStyle;
        if (nameText)
        {
            nameText.text = item.GroupName.GetText();
        }
    }

    public void SetData(Zennerix.Map.Object.BuildingStyleV2 item)
    {
        // Replaced by the table's style of the current group with the same ID before display.
        item = Zennerix.Map.Object.BuildingStyleTable.globalConfig.GetStyleOfCurrentGroup(item.ID);
        currentStyle = item;
        this.icon.sprite = item.icon;
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_buildingStyle;
        if (nameText)
        {
            nameText.text = item.GetStyleName();
        }
    }
}
