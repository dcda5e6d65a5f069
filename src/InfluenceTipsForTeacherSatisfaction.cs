/*
 * Shows and hides a staff satisfaction tips panel on hover, playing its tween forward on pointer
 * enter and back on exit. The panel's data is refreshed before it opens. It also offers helpers to
 * destroy a given object and to select a data panel tab by name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs;

public class InfluenceTipsForTeacherSatisfaction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public SatisfactionPanelTips_Staff Tips;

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
        Tips.GetComponent<UnityExtensions.Tween.TweenPlayer>().SetBackDirectionAndEnabled();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        var tweenPlayer = Tips.GetComponent<UnityExtensions.Tween.TweenPlayer>();
        Tips.RefreshDataSatisfactionModifyerRoot();
        tweenPlayer.SetForwardDirectionAndEnabled();
    }
}
