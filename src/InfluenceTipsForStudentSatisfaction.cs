/*
 * Shows the student satisfaction tips by tweening them forward on pointer enter and back on
 * pointer exit. It can also destroy tip objects or select a main data panel tab by name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions.Tween;
using FrameworkNs;

public class InfluenceTipsForStudentSatisfaction : MonoBehaviour,IPointerEnterHandler,  IPointerExitHandler
{
    public SatisfactionPanelTips_Student Tips;
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public void SelectPage(string name)
    {
        UI_Main.Instance.dataPanel.TabControl.SelectTab(name);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        var tween = Tips.GetComponent<TweenPlayer>();
        tween.SetBackDirectionAndEnabled();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        var tween = Tips.GetComponent<TweenPlayer>();
        // Refreshing before the tween starts means the panel is updated each time the pointer
        // enters.
        Tips.RefreshDataSatisfactionModifyerRoot();
        tween.SetForwardDirectionAndEnabled();
    }
}
