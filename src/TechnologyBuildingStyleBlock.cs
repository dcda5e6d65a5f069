/*
 * Tips block that shows a placeable or a building style with its icon, the building-style
 * background colour and, if present, a name label. The hover tip names whichever was set, and the
 * placeable wins if both setters have run.
 */
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TechnologyBuildingStyleBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;
    PlaceableBase current;
    Zennerix.Map.Object.BuildingStyleV2 currentStyle;
    /// <summary>
    /// Always reports itself as tipsable, even before SetData.
    /// </summary>
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    /// <summary>
    /// Returns null when neither setter has run.
    /// </summary>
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
        return null;
    }

    public void SetData(PlaceableBase item)
    {
        current = item;
        this.icon.sprite = item.icon;
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_buildingStyle;
        if (nameText)
        {
            nameText.text = item.GetFurnitureName();
        }
    }

    public void SetData(Zennerix.Map.Object.BuildingStyleV2 item)
    {
        // The style passed in is swapped for the table's style of the current group with the same
        // ID. The icon and name come from that swapped style.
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
