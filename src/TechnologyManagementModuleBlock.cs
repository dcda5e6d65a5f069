/*
 * UI block that shows a game item's icon and name on the management-module type colour, and
 * supplies a text tip with the item's name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameItem = ProjectSchoolNs.GameItemNs.GameItem;
using TMPro;
using Organization = ProjectSchoolNs.OrganizationalNs.Organization;
using ProjectSchoolNs;

public class TechnologyManagementModuleBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;

    private GameItem current;

    public bool Tipsable
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Destroys the tip object it is handed.
    /// </summary>
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }
    /// <summary>
    /// Returns no tip until SetData has stored an item.
    /// </summary>
    public GameObject GetTipsData()
    {
        if (current != null)
            return TipsUtility.GetTextTips(current.GetName());
        else
            return null;
    }

    public void SetData(GameItem item)
    {
        // A null item leaves the previously stored item and the visuals unchanged.
        if (item == null) return;
        current = item;

        icon.sprite = item.Icon;
        typeBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_managementModule;
        // nameText is optional and is skipped when unset.
        if (nameText)
        {
            nameText.text = item.GetName();
        }
    }
}
