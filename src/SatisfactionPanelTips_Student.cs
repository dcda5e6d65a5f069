/*
 * Fills a student tooltip panel with the student satisfaction summary and one row per satisfaction
 * cause that currently affects students. While the panel is enabled, it rebuilds every in-game
 * minute: OnEnable adds UpdateList to the time module's minute event, and OnDisable removes it.
 * Rows come from a SimpleElementContainer created on first refresh with CreateElement as its
 * factory. Each row's button calls TraceSatisfactionModifyer, which moves the map selection
 * through that cause's characters using a cursor kept in i.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SatisfactionPanelTips_Student : UIPanelBase
{
    public Transform SatisfactionModifyerRoot;

    public Image StudentSatisfactionIcon;

    public TextMeshProUGUI StudentSatisfactionText;

    public GameObject nullObject;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Paired with the removal in OnDisable, so a hidden panel stops refreshing and is not
        // called after it is disabled.
        Module<TimeModule>.Instance.OnMinuteChanged.AddListener(UpdateList);
    }

    protected override void OnDisable()
    {
        Module<TimeModule>.Instance.OnMinuteChanged.RemoveListener(UpdateList);
        base.OnDisable();
    }

    /// <summary>
    /// The previous and current minute values are ignored; any minute change triggers a full
    /// rebuild.
    /// </summary>
    void UpdateList(int pre, int cur)
    {
        RefreshDataSatisfactionModifyerRoot();
    }

    SimpleElementContainer<ValueElementCell_Influence> elementContainer;

    public void RefreshDataSatisfactionModifyerRoot()
    {
        StudentSatisfactionIcon.sprite =
            Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfactionIcon;

        StudentSatisfactionText.text =
            Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfactionText;

        StudentSatisfactionText.color = ColorPlatteUtil.GetSatisfactionRankColor(
            Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfaction);

        // Built once and reused, so each minute's rebuild takes pooled rows instead of new
        // instances.
        elementContainer ??= new SimpleElementContainer<ValueElementCell_Influence>(CreateElement);


        // The scope lasts until the method returns; rows for this rebuild are taken from it
        // through TakeOne.
        using var initSc = elementContainer.InitVisibleElementByScope();

        foreach (var (id, list) in Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic)
        {
            // Causes without a config are skipped and get no row.
            if (Module<CharacterModule>.Instance.SatisfactionSubModule.
                    TryGetSatisfactionModifyerConfig(id, out var config))
            {
                // Despite its name, staffCnt counts students with a nonzero converted value; for
                // values 3, 0 and -1 it is 2 and the total is 2, so the row shows "2" in good
                // colours.
                int staffCnt = 0;
                int totalModifyValue = 0;
                foreach (var entity in list)
                {
                    // The Student check comes first, so characters with other jobs never reach the
                    // per-character lookup.
                    if (entity.CharacterInfo.Job is Student &&
                        entity.CharacterInfo.satisfactionModifyer.
                            TryGetValue(id, out var satisfactionInfluence))
                    {
                        float influence = satisfactionInfluence.value;
                        int modifyValue = config.GetmModifyValue(influence);
                        totalModifyValue += modifyValue;
                        if (modifyValue != 0)
                        {
                            staffCnt++;
                        }
                    }
                }

                // A cause where every student's converted value is zero gets no row.
                if (staffCnt > 0)
                {
                    var cell = initSc.TakeOne();

                    string desc_value = "";
                    Color color_value = default;
                    if (totalModifyValue < 0)
                    {
                        desc_value = staffCnt.ToString() + Framework.I18nMgr.GetText("人");
                        color_value = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                    }

                    // The count text is the same in both branches; a total of exactly zero counts
                    // as good.
                    if (totalModifyValue >= 0)
                    {
                        desc_value = staffCnt.ToString() + Framework.I18nMgr.GetText("人");
                        color_value = ColorPlatteUtil.GlobalTable.KeyColor_good;
                        cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                    }


                    cell.SetData(config.GetReason(), "", desc_value, color_value);

                    // Earlier listeners on the reused cell are cleared before this row's one is added.
                    cell.btn.onClick.RemoveAllListeners();
                    // Each row's lambda captures its own iteration's id.
                    cell.btn.onClick.AddListener((() => { TraceSatisfactionModifyer(id); }));
                }
            }
        }
    }

    /// <summary>
    /// Factory for new rows: it parents them under the root and resets local scale to one, because
    /// reparenting keeps world scale.
    /// </summary>
    ValueElementCell_Influence CreateElement()
    {
        var element = ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Influence>(
            "ValueElementCell_Influence",
            UILayer.MiddleUI, null);

        element.transform.SetParent(SatisfactionModifyerRoot);
        element.transform.localScale = Vector3.one;
        return element;
    }

    /// <summary>
    /// A single cursor is shared by every cause, so switching causes continues from the old
    /// position after clamping.
    /// </summary>
    int i;

    public void TraceSatisfactionModifyer(long id)
    {
        if (!Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic.
                TryGetValue(id, out var list))
        {
            return;
        }

        // This keeps the index inside the current list after the list shrinks or after a longer
        // list was traced; for example, 4 with 2 entries becomes 1.
        i = Mathf.Clamp(i, 0, list.Count - 1);

        var entity = list[i];
        if (entity != null)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(entity);
            Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus();
        }

        // The cursor moves even when the entry was null, and it wraps to 0 after the last index.
        i++;
        if (i > list.Count - 1)
        {
            i = 0;
        }
    }
}
