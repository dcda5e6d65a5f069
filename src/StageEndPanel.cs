/*
 * SetData resets the panel and starts the reputation phase. Update then copies showTween's
 * normalized time into progress each frame and routes it to the handler for the current state.
 * Each phase restarts showTween from zero and hands over to the next phase once the curve value
 * reaches 1: reputation, then money, then End. In the watingStart and end states Update does
 * nothing, so nothing counts until SetData is called.
 */
using Zennerix.SemesterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityExtensions.Tween;

/// <summary>
/// Counts the stage reputation and then money rewards up from zero, then shows the level mark and
/// the confirm button; both are added only when the panel closes.
/// </summary>
public class StageEndPanel : UIPanelBase
{
    public TextMeshProUGUI stageName;
    public TextMeshProUGUI moneyCounter;
    public TextMeshProUGUI FullmoneyCounter;
    public TextMeshProUGUI reputationCounter;
    public TextMeshProUGUI reputationFullCounter;
    public Slider reputationlastSlider;
    public Slider reputationCurrentSlider;
    public TextMeshProUGUI schoolLevelText;
    public Image schoolLevelIcon;
    public TextMeshProUGUI schoolLevelCounter;
    public Button applybtn;
    public TweenPlayer showTween;
    public TweenPlayer reputationCounterTween;
    public TweenPlayer moneyCounterTween;
    public TweenPlayer LevelUpTween;
    public TweenPlayer LevelDownTween;
    public TweenPlayer MarkTween;
    public Image mark;
    public float showTime;
    public StageReward reward;
    public SemesterStage stage;
    /// <summary>
    /// Defaults to watingStart, the first enum value.
    /// </summary>
    public StageEndPanelstate state;

    /// <summary>
    /// Maps tween progress to the fraction of the reward shown. A phase advances only when this
    /// returns at least 1.
    /// </summary>
    public AnimationCurve lerpCurve;

    int currentMoney;
    int currentReputation;
    /// <summary>
    /// Refreshed from showTween.normalizedTime at the start of every Update.
    /// </summary>
    float progress;

    public enum StageEndPanelstate
    {
        watingStart, reputation, money, end
    }

    public void SetData(SemesterStage semesterStage, StageReward stageReward)
    {
        mark.gameObject.SetActive(false);
        reward = stageReward;
        stage = semesterStage;
        stageName.text = stage.GetMissionName();
        applybtn.gameObject.SetActive(false);
        // The rewards are applied in ClosePanel, so this button is the visible path that grants
        // them.
        applybtn.onClick.AddListener(ClosePanel);
        StartCalculateReputation();
        OpenPanel();
    }

    void StartCalculateReputation()
    {
        state = StageEndPanelstate.reputation;
        var reputation = FrameworkNs.Module<ProjectSchoolNs.RPModule>.Instance.RP;
        // Both sliders start at the current RP. Only the current slider moves afterwards, so the
        // gap between them shows the gain.
        reputationlastSlider.value = reputation;
        reputationCurrentSlider.value = reputation;
        // showTween is used only as a clock: its normalized time drives progress, over showTime.
        showTween.duration = showTime;
        showTween.normalizedTime = 0;
        showTween.SetForwardDirectionAndEnabled();
        reputationCounterTween.normalizedTime = 0;
        reputationCounterTween.SetForwardDirectionAndEnabled();
    }

    void UpdateReputation()
    {
        // Counted up as the money is below: the reputation is added only when the panel closes.
        var lp = lerpCurve.Evaluate(progress);
        // Example: reward.reputation 40 at a curve value of 0.5 gives 20.
        int calculateReputation = Mathf.RoundToInt(Mathf.Lerp(0, reward.reputation, lp));
        // Comparing with the shown text updates the labels and slider only when the rounded value
        // changes.
        if (reputationCounter.text != calculateReputation.ToString())
        {
            // RP has not been modified yet, so the total is the current RP plus the partial count.
            var reputation = FrameworkNs.Module<ProjectSchoolNs.RPModule>.Instance.RP + calculateReputation;
            reputationCounter.text = calculateReputation.ToString();
            reputationFullCounter.text = reputation.ToString();
            reputationCurrentSlider.value = reputation;
        }
        // Once the curve reaches 1 the money is counted next.
        if (lp >= 1)
        {
            reputationCounterTween.normalizedTime = 0;
            reputationCounterTween.enabled = false;
            StartCalculateMoney();
        }
    }

    void StartCalculateMoney()
    {
        state = StageEndPanelstate.money;
        // showTween is restarted from zero, so the money count begins at 0 rather than at the
        // finished reputation value.
        showTween.duration = showTime;
        showTween.normalizedTime = 0;
        showTween.SetForwardDirectionAndEnabled();
        showTween.onForwardArrived += () => { };
        moneyCounterTween.normalizedTime = 0;
        moneyCounterTween.SetForwardDirectionAndEnabled();
    }

    void UpdateMoney()
    {
        var lp = lerpCurve.Evaluate(progress);
        // Example: reward.money 1000 at a curve value of 0.25 gives 250. The full counter then
        // shows the school's money plus 250, followed by "￥".
        int calculateMoney = Mathf.RoundToInt(Mathf.Lerp(0, reward.money, lp));
        if (moneyCounter.text != (calculateMoney).ToString())
        {
            moneyCounter.text = calculateMoney.ToString();
            FullmoneyCounter.text = (FrameworkNs.Module<SchoolModule>.Instance.money + calculateMoney).ToString() + "￥";
        }
        if (lp >= 1)
        {
            moneyCounterTween.normalizedTime = 0;
            moneyCounterTween.enabled = false;
            End();
        }
    }

    void End()
    {
        state = StageEndPanelstate.end;
        applybtn.gameObject.SetActive(true);
        // The mark sprite is chosen by reward.level.
        mark.sprite = SpriteTable.GetLevelMarkSprite(reward.level);
        MarkTween.SetForwardDirectionAndEnabled();
    }

    /// <summary>
    /// Money is added as a bonus and RP is modified, tagged with the stage name text, after the
    /// base close. This happens on whichever path calls ClosePanel.
    /// </summary>
    public override void ClosePanel()
    {
        base.ClosePanel();

        FrameworkNs.Module<SchoolModule>.Instance.AddMoney(reward.money, MoneyUseType.bonus);
        FrameworkNs.Module<ProjectSchoolNs.RPModule>.Instance.ModifyRP(reward.reputation, stageName.text);
    }

    private void Update()
    {
        progress = showTween.normalizedTime;
        switch (state)
        {
            case StageEndPanelstate.reputation:
                UpdateReputation();
                break;
            case StageEndPanelstate.money:
                UpdateMoney();
                break;
        }
    }
}
