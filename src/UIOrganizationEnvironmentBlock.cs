/*
 * Clickable block for one environment stat of an organization. Its tips type decides whether a tip
 * can show and what the tip displays. It also decides which furniture category a click opens. A
 * click brings the main UI to the build panel if needed, opens the furniture page, and filters it
 * to the category for that stat.
 */
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIOrganizationEnvironmentBlock : UIInfoWidget<Organization>, I_Tipsable
{
    public ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType tipsType;

    public Button btn;

    /// <summary>
    /// Re-evaluated on every read from the current data and tipsType.
    /// </summary>
    public bool Tipsable => ProjectSchoolNs.UIOrganizationEnvironmentTips.CanShowTips(data, tipsType);

    void Awake()
    {
        // The listener added here is removed in OnDestroy.
        btn.onClick.AddListener(OnClickBlock);
    }

    void OnDestroy()
    {
        btn.onClick.RemoveAllListeners();
    }

    public void OnClickBlock()
    {
        switch (tipsType)
        {
            case ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType.Light:
                // When another state is current, every state is popped before the build panel is
                // pushed; when the build panel is already current, the stack is left unchanged.
                if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                }
                UI_Main.Instance.BuildPanel.SetPage("家具面板");
                UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.light);
                break;
            case ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType.Temperatrue:
                if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                }
                UI_Main.Instance.BuildPanel.SetPage("家具面板");
                UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.temperature);
                break;
            case ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType.CleanCoutner:
                if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                }
                UI_Main.Instance.BuildPanel.SetPage("家具面板");
                UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.hygiene);
                break;
            // Beauty and noise both open the decorate category.
            case ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType.Beautiful:
            case ProjectSchoolNs.UIOrganizationEnvironmentTips.TipsType.NoiseCounter:
                if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                }
                UI_Main.Instance.BuildPanel.SetPage("家具面板");
                UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(null, PlaceableBase.UIPanelType.decorate);
                break;
            // Any other tips type ignores the click.
            default:
                break;
        }
    }

    public GameObject GetTipsData()
    {
        // The tip instance is fetched with an empty key and then bound to this block's
        // organization and type.
        var ins = ObjectTable.GetUIDataInstanceComponment<ProjectSchoolNs.UIOrganizationEnvironmentTips>("");
        ins.SetData(data, tipsType);
       return ins.gameObject;
    }

    public void DestoryTipsData(GameObject obj)
    {
        Helpers.DestroySelf(obj);
    }
}
