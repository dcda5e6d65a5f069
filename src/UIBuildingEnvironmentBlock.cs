/*
 * Tooltip block for one environment aspect of a building. SetData stores the building, and
 * GetTipsData builds a UIOrganizationEnvironmentTips for it using the configured tipsType.
 */
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIBuildingEnvironmentBlock : MonoBehaviour, I_Tipsable, IDataWidget<Building>
{
    public UIOrganizationEnvironmentTips.TipsType tipsType;
    public bool Tipsable => true;
    private Building building;

    public void SetData(Building building)
    {
        this.building = building;
    }

    public GameObject GetTipsData()
    {
        // Until a building has been set, no tip is built and null is returned.
        if (building == null) return null;
        var tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationEnvironmentTips>();
        tips.SetData(building,tipsType);
        return tips.gameObject;
    }

    public void DestoryTipsData(GameObject obj)
    {
        Helpers.DestroySelf(obj);
    }
    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    public void RefreshUI()
    {
    }
}
