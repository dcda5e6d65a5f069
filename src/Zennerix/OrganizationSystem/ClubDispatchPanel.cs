/*
 * Fills a panel with a dispatch target's current event name, message and poster, and wires its
 * button. When the dispatch function is unlocked, the button replaces the UI state stack with the
 * dispatch panel and selects this target; otherwise it shows a tip.
 */
using FrameworkNs;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

// ReSharper disable once CheckNamespace
namespace Zennerix.OrganizationSystem;

public class ClubDispatchPanel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI titleTMP;

    [SerializeField]
    private TextMeshProUGUI descriptionTMP;

    [SerializeField]
    private Image post;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextMeshProUGUI buttonTextTMP;

    public void SetData(DispatchTarget target)
    {
        titleTMP.text = target.CurrentEvent.DispatchNameI18n.GetText();
        descriptionTMP.text = target.CurrentEvent.DispatchMessageI18n.GetText();
        post.sprite = target.CurrentEvent.Post;
        // The target is captured by the closure, so a click always selects the target passed to
        // this SetData call.
        button.onClick.AddListener(() =>
        {
            if(Module<DispatchModule>.Instance.DispatchFunction.IsUnlock)
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.dispatchPanel);
                UI_Main.Instance.dispatchPanel.SetSelectTarget(target);
                return;
            }
            Singleton<UIManager>.Instance.ShowTips("没有对外办事处");
        });
        // The label depends on target.isInDispatch, but the click action is the same in both
        // cases.
        buttonTextTMP.text = target.isInDispatch
                ? Framework.I18nMgr.GetText("打开派遣面板", null)
                : Framework.I18nMgr.GetText("前往参与", null);
    }
}
