/*
 * Shows the school-wide satisfaction summary and lists the satisfaction modifiers currently
 * affecting students or staff. While the panel is enabled, every in-game minute change runs
 * RefreshDataSatisfactionModifyerRoot. That method updates the expectation slider, the four
 * threshold labels, the overall icon and text, and one row per modifier group. Clicking a row
 * calls TraceSatisfactionModifyer, which moves the map selection through that group's characters
 * one click at a time.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class SatisfactionPanelTips : UIPanelBase
{
    public Transform SatisfactionModifyerRoot;
    public Image AllSatisfactionIcon;
    public TextMeshProUGUI AllSatisfactionText;

    public GameObject nullObject;
    
    public Slider slider;
    public TextMeshProUGUI veryLow;
    public TextMeshProUGUI low;
    public TextMeshProUGUI middle;
    public TextMeshProUGUI high;
    private SimpleElementContainer<ValueElementCell_Influence> elementContainer;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribing in OnEnable and unsubscribing in OnDisable means the refresh only runs while
        // the panel is active.
        Module<TimeModule>.Instance.OnMinuteChanged.AddListener(UpdateList);
    }

    protected override void OnDisable()
    {
        Module<TimeModule>.Instance.OnMinuteChanged.RemoveListener(UpdateList);
        base.OnDisable();
    }

    private void UpdateList(int pre, int cur)
    {
        RefreshDataSatisfactionModifyerRoot();
    }

    public void RefreshDataSatisfactionModifyerRoot()
    {
        // Each of these widgets is optional and skipped if unassigned; the overall icon and text
        // below are not checked.
        if (slider)
        {
            slider.value = Module<InfluenceModule>.Instance.InfluenceExpectRatio;
        }
        if (veryLow)
        {
            veryLow.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.verylow).ToString("0");
        }
        if (low)
        {
            low.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.low).ToString("0");
        }
        if (middle)
        {
            middle.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.middle).ToString("0");
        }
        if (high)
        {
            high.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.high).ToString("0");
        }
        AllSatisfactionIcon.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionIcon;
        AllSatisfactionText.text = Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionText;
        AllSatisfactionText.color = ColorPlatteUtil.GetSatisfactionRankColor(Module<InfluenceModule>.Instance.InfluenceRank);
        

        // The container is created on the first refresh and kept afterwards. Rows are taken from
        // the scope, which is disposed when the using block ends.
        elementContainer ??= new SimpleElementContainer<ValueElementCell_Influence>(CreateElement);
        using (var scope = elementContainer.InitVisibleElementByScope())
        {
            bool hasValidGroup = false;
            foreach (var (id, chs) in Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic)
            {
                if (Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(id,
                        out var config))
                {
                    int count = 0;
                    int sum = 0;
                    foreach (var characterEntity in chs)
                    {
                        // Only Student and Staff characters count; other characters in the group
                        // are skipped entirely.
                        if (characterEntity.CharacterInfo.Job is Student or Staff)
                        {
                            if (characterEntity.CharacterInfo.satisfactionModifyer.TryGetValue(id, out var data))
                            {
                                float rank = data.value;
                                var t = config.GetmModifyValue(rank);
                                // Zero contributions add nothing to sum and are not counted, so
                                // values -2, 0 and -1 give sum -3 and count 2.
                                sum += t;
                                if (t != 0)
                                {
                                    count++;
                                }
                            }
                        }
                    }

                    // A group gets no row unless at least one counted character has a non-zero
                    // contribution.
                    if (count > 0)
                    {
                        hasValidGroup = true;
                        var ui = scope.TakeOne();
                        string source="";
                        Color color=default;
                        // The two checks cover every sum: a negative sum uses the bad colours, and
                        // zero or positive uses the good ones. The label is the count plus the
                        // localized unit text in either case.
                        if (sum < 0)
                        {
                            source = count.ToString() + Framework.I18nMgr.GetText("人");
                            color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                            ui.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                        }

                        if (sum >= 0)
                        {
                            source = count.ToString() + Framework.I18nMgr.GetText("人");
                            color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                            ui.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                        }

                        ui.SetData(config.GetReason(-1), "", source, color);
                        // Reused rows may already have a listener, so it is cleared before the
                        // click handler is added.
                        ui.btn.onClick.RemoveAllListeners();
                        // The lambda captures this group's id, so each row traces its own group.
                        ui.btn.onClick.AddListener(() =>
                        {
                            TraceSatisfactionModifyer(id);
                        });
                    }
                }
            }

            // The placeholder is shown only when no group produced a row.
            if (hasValidGroup)
            {
                nullObject.SetActive(false);
                SatisfactionModifyerRoot.gameObject.SetActive(true);
            }
            else
            {
                nullObject.SetActive(true);
                SatisfactionModifyerRoot.gameObject.SetActive(false);
            }
        }
    }
    
    
    ValueElementCell_Influence CreateElement()
    {
        var val = ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Influence>(
            nameof(ValueElementCell_Influence), UILayer.MiddleUI);
        // Parented with worldPositionStays false so the row takes on the root's local space, then
        // its scale is reset to 1.
        val.transform.SetParent(SatisfactionModifyerRoot, false);
        val.transform.localScale = Vector3.one;
        return val;
    }

    /// <summary>
    /// A cycling index shared by all groups. Switching to another group resumes from the index
    /// reached before, clamped to that group's size.
    /// </summary>
    int i = 0;

    public void TraceSatisfactionModifyer(long id)
    {
        if(!Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic.TryGetValue(id,out var list))
            return;
        // With three characters, successive clicks select indexes 0, 1 and 2, then wrap back to 0.
        i = Mathf.Clamp(i, 0,list.Count-1);
        var con = list[i];
        if (con != null)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(con);
            Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus(0.1f);
        }

        i++;
        if (i > list.Count - 1)
        {
            i = 0;
        }
    }
}
