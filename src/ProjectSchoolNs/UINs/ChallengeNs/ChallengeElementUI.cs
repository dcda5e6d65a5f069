/*
 * Displays one challenge as a list row: its icon, name, progress fill and text, reward items, a
 * receive button and a red point. SetData stores the info and redraws at once. ChangeData stores
 * new info without redrawing and restarts the effect tweens. ChangedDataAnimationCompleted hides
 * the effect and raises OnChangedData. A receive-button click raises OnClickReceive with this row,
 * so the owner decides what claiming does.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.ChallengeNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
#nullable enable
namespace ProjectSchoolNs.UINs.ChallengeNs;

public class ChallengeElementUI : MonoBehaviour, IDataWidget<ChallengeInfo>
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image progress;
    [SerializeField]
    private TextMeshProUGUI currentTxt;
    [SerializeField]
    private TextMeshProUGUI targetTxt;
    [SerializeField]
    private Transform rewardRoot;
    [SerializeField]
    private Button receiveBtn;
    [SerializeField]
    private TextMeshProUGUI rewardCountTxt;
    [SerializeField]
    private GameObject rewardCountGo;
    [SerializeField]
    private RedPointView redPointView;

    [SerializeField]
    private GameObject effgo;

    public event Action<ChallengeElementUI>? OnClickReceive;
    public event Action OnChangedData;

    private SimpleElementContainer<SchoolCurrencyItemUI>? schoolCurrencyItems;

    private ChallengeInfo info;
    public ChallengeInfo Info => info;

    public FlyIconEmitter FlyIconEmitter;
    private void Awake()
    {
        // Registered once in Awake, so each click reaches OnClickReceive through ClickReceive.
        receiveBtn.onClick.AddListener(ClickReceive);
    }

    private void ClickReceive()
    {
        OnClickReceive?.Invoke(this);
    }

    public void SetData(ChallengeInfo info)
    {
        this.info = info;
        RefreshUI();
    }
    /// <summary>
    /// Ends the effect that ChangeData started: the effect object is hidden first, then
    /// OnChangedData is raised.
    /// </summary>
    public void ChangedDataAnimationCompleted()
    {
        effgo.SetActive(false);
        OnChangedData?.Invoke();
    }

    public void UpdateRedPoint(bool state)
    {
        redPointView.SetState(state);
    }

    public void RefreshUI()
    {
        this.icon.sprite = info.Icon;
        this.title.text = info.Name;

        // The background is optional; the Unity object check skips tinting when it is unassigned.
        if(background)
            background.color = info.Challenge.Color;

        // RefreshCompleteState can turn the receive button on for a completed challenge. The
        // received branch below hides it again, so a claimed entry never shows the button.
        RefreshCompleteState();

        var progressRange = info.GetProgressRange();
        // For percentage progress only x is shown: x=45 gives "45" followed by a smaller "%".
        // Otherwise x=45 and y=100 show "45" and "/100".
        if (info.IsPercentage)
        {
            targetTxt.gameObject.SetActive(false);
            currentTxt.text = string.Format("{0}<size=22>%</size>", progressRange.x);
        }
        else
        {
            currentTxt.text = progressRange.x.ToString();
            targetTxt.gameObject.SetActive(true);
            targetTxt.text = string.Format("/{0}", progressRange.y);
        }
        var progressValue = info.GetProgress();

        // GetProgress is used directly as the fill fraction.
        progress.fillAmount = progressValue;
        // Claimed entries hide the button and title; unclaimed entries show the title again.
        if(info.received)
        {
            RefreshReceiveState();
        }
        else
        {
            title.gameObject.SetActive(true);
        }
    }

    private void RefreshReceiveState()
    {
        receiveBtn.gameObject.SetActive(false);
        title.gameObject.SetActive(false);
    }

    public void RefreshCompleteState()
    {
        // The red point shows only while the challenge is completed but not yet received.
        redPointView.SetState(info.IsCompleted && !info.received);
        // The reward container is created on the first refresh and reused after that.
        schoolCurrencyItems ??= new(Zennerix.ObjectTable.GetUIPrefab<SchoolCurrencyItemUI>("ContributionElement_smallnoBG"), rewardRoot);

        using var initScope = schoolCurrencyItems.InitVisibleElementByScope();
        {
            // The first item taken is always the exp reward; one more item follows for each valid
            // currency entry.
            var itemInstance = initScope.TakeOne();
            // A negative Exp is shown as "???" and gets no tip override (null).
            itemInstance.countTMP.text = info.Reward.Exp >= 0 ? info.Reward.Exp.ToString() : "???";
            // Completed rewards are drawn black at 0.6 alpha; pending ones use the palette colour.
            itemInstance.countTMP.color = info.IsCompleted ? Color.black.ReplateA(0.6f) : ColorPlatteUtil.GlobalTable.KeyColor_notgood;
            itemInstance.TipsBlock.OverrideTipsData = info.Reward.Exp < 0 ? null : FrameworkNs.Framework.I18nMgr.GetFormartText("学园评分奖励", "学园评分奖励");

            foreach (var (type, count) in info.Reward.FinalCurrencyPacket.GetValidItems())
            {
                var itemInstance2 = initScope.TakeOne();
                itemInstance2.SetData(type, count);
                itemInstance2.countTMP.color = info.IsCompleted ? Color.black.ReplateA(0.6f) : ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                itemInstance2.TipsBlock.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetFormartText("金钱奖励", "金钱奖励");
            }

            if (info.IsCompleted)
            {
                receiveBtn.gameObject.SetActive(true);
                // The count badge is optional. With CompletedCount 3 it shows "x3"; a count of 1
                // or less hides it.
                if (rewardCountGo)
                {
                    if (info.CompletedCount > 1)
                    {
                        rewardCountGo.SetActive(true);
                        rewardCountTxt.text = "x" + info.CompletedCount.ToString();
                    }
                    else
                    {
                        rewardCountGo.SetActive(false);
                    }
                }
            }
            else
            {
                if (rewardCountGo)
                    rewardCountGo.SetActive(false);
                receiveBtn.gameObject.SetActive(false);
            }
        }
    }

    public void ChangeData(ChallengeInfo info)
    {
        // The info is stored but the row is not redrawn here.
        this.info = info;
        
        effgo.SetActive(true);
        var tweens = effgo.GetComponents<UnityExtensions.Tween.TweenPlayer>();
        foreach (var item in tweens)
        {
            // Rewinding to 0 makes every tween replay from its start on each change, even if a
            // previous run was still playing.
            item.normalizedTime = 0f;
            item.SetForwardDirectionAndEnabled();
        }
    }
    public void SetVisible(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }
}
