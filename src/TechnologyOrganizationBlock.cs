/*
 * UI block that shows an organization's icon and template name on the organization type colour,
 * and supplies a text tip with that name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameItem = ProjectSchoolNs.GameItemNs.GameItem;
using TMPro;
using Organization = ProjectSchoolNs.OrganizationalNs.Organization;

public class TechnologyOrganizationBlock : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image typeBG;
    public TextMeshProUGUI nameText;
    private Organization current;

    public bool Tipsable
    {
        get
        {
            return true;
        }
    }
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }
    /// <summary>
    /// Returns no tip until SetData has stored an organization.
    /// </summary>
    public GameObject GetTipsData()
    {
        if (current != null)
            return TipsUtility.GetTextTips(current.GetOrganizationTemplateName());
        else
            return null;
    }

    public void SetData(Organization item)
    {
        // Stored before the visuals are filled, so GetTipsData uses this organization from here
        // on.
        current = item;

        icon.sprite = item.GetIcon(true);
        typeBG.color = ColorPlatteUtil.GlobalTable.BlockTypeColor_organization;

        // nameText is optional and is skipped when unset.
        if (nameText)
        {
            nameText.text = item.GetOrganizationTemplateName();
        }
    }
}
