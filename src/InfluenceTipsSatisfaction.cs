/*
 * Hover trigger for a satisfaction tips panel that also shows an up or down arrow when the
 * influence module's ability surplus changes, and drives a slider from the expected influence
 * ratio. Every Update recomputes the modifier. A change shows one arrow and cancels any pending
 * timer; an unchanged value schedules a 5-second unscaled timer that hides both arrows. The timer
 * id is shared by Update, the timer callback and OnDisable, and 0 means no timer is pending.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InfluenceNs;


public class InfluenceTipsSatisfaction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public SatisfactionPanelTips Tips;
    public Image arrowAddIcon;
    public Image arrowReduceIcon;

    public Slider slider;

    int timetaskId;

    /// <summary>
    /// Surplus recorded at the last change, truncated to int; it starts at 0, so a first positive
    /// value shows the up arrow.
    /// </summary>
    int lastAbilitySurplus;

    void Update()
    {
        UpdateInfluence();
    }

    /// <summary>
    /// Cancels a pending timer so its callback cannot toggle the arrows while this object is
    /// disabled.
    /// </summary>
    private void OnDisable()
    {
        if (timetaskId != 0)
        {
            Singleton<TimerManager>.Instance.RemoveTimer(timetaskId);
            timetaskId = 0;
        }
    }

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

    void UpdateInfluence()
    {
        ValueModifierOutPut valueModifierOutPut = Module<InfluenceModule>.Instance.CalculateModifyer();
        // With no modifier, both the arrows and the slider are left untouched this frame.
        if (valueModifierOutPut.modifyer == null)
            return;
        // The cast truncates toward zero, so a move from 3.2 to 3.8 counts as no change.
        int currentAbilitySurplus = (int)valueModifierOutPut.modifyer.abilitySurplus;
        if (currentAbilitySurplus > lastAbilitySurplus)
        {
            arrowAddIcon.gameObject.SetActive(true);
            arrowReduceIcon.gameObject.SetActive(false);
            lastAbilitySurplus = currentAbilitySurplus;
            if (timetaskId != 0)
            {
                Singleton<TimerManager>.Instance.RemoveTimer(timetaskId);
                timetaskId = 0;
            }
        }
        else if (currentAbilitySurplus < lastAbilitySurplus)
        {
            arrowAddIcon.gameObject.SetActive(false);
            arrowReduceIcon.gameObject.SetActive(true);
            lastAbilitySurplus = currentAbilitySurplus;
            if (timetaskId != 0)
            {
                Singleton<TimerManager>.Instance.RemoveTimer(timetaskId);
                timetaskId = 0;
            }
        }
        else if (timetaskId == 0)
        {
            // Scheduled once per unchanged stretch; the callback resets the id so a later
            // unchanged stretch can schedule again.
            timetaskId = Singleton<TimerManager>.Instance.AddDelayCall(5, TimeMode.Unscale, () =>
            {
                timetaskId = 0;
                arrowAddIcon.gameObject.SetActive(false);
                arrowReduceIcon.gameObject.SetActive(false);
            }, TimerScope.Module);
        }

        // The Unity null check lets the slider be left unassigned.
        if (slider)
        {
            slider.value = Module<InfluenceModule>.Instance.InfluenceExpectRatio;
        }

    }
}
