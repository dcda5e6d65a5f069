/*
 * Fills a staff tooltip panel with the employee satisfaction summary and one row per satisfaction
 * cause that currently affects teachers, or other staff when isOtherStaff is set.
 * RefreshDataSatisfactionModifyerRoot reads the satisfaction sub-module and takes rows from a
 * SimpleElementContainer created on first use with CreateElement as its factory. It wires each
 * row's button to TraceSatisfactionModifyer. That method moves the map selection through the
 * characters listed under a cause, keeping its position in the field i between clicks.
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

public class SatisfactionPanelTips_Staff : UIPanelBase
{
    public Transform SatisfactionModifyerRoot;
    public Image TeacherSatisfactionIcon;
    public TextMeshProUGUI TeacherSatisfactionText;


    /// <summary>
    /// True counts only OtherStaff jobs, false counts only Teacher jobs; characters with any other
    /// job are skipped in both cases.
    /// </summary>
    public bool isOtherStaff = false;


    SimpleElementContainer<ValueElementCell_Influence> elementContainer;

    public void RefreshDataSatisfactionModifyerRoot()
    {
        TeacherSatisfactionIcon.sprite =
            Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfactionIcon;

        TeacherSatisfactionText.text =
            Module<CharacterModule>.Instance.SatisfactionSubModule.TeacherSatisfactionText;

        TeacherSatisfactionText.color = ColorPlatteUtil.GetSatisfactionRankColor(
            Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction);

        // The ??= makes the container and its factory once, then reuses them on later refreshes.
        elementContainer ??= new SimpleElementContainer<ValueElementCell_Influence>(CreateElement);

        // The scope lasts until the method returns; every row shown for this refresh is taken from
        // it through TakeOne.
        using var initSc = elementContainer.InitVisibleElementByScope();

        foreach (var (id, list) in Module<CharacterModule>.Instance.SatisfactionSubModule.SatisfactionModifyerDic)
        {
            // A cause with no config is skipped and never produces a row.
            if (Module<CharacterModule>.Instance.SatisfactionSubModule.
                    TryGetSatisfactionModifyerConfig(id, out var config))
            {
                // staffCnt counts only nonzero converted values while totalModifyValue sums all of
                // them; for values -2, 0 and +1 that gives a count of 2 and a total of -1, so the
                // row reads "2" with the bad colours.
                int staffCnt = 0;
                int totalModifyValue = 0;
                foreach (var entity in list)
                {
                    if (isOtherStaff)
                    {
                        if (!(entity.CharacterInfo.Job is OtherStaff))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!(entity.CharacterInfo.Job is Teacher))
                        {
                            continue;
                        }
                    }


                    // A character listed under the cause but lacking an entry for this id in its
                    // own satisfactionModifyer adds nothing.
                    if (entity.CharacterInfo.satisfactionModifyer.
                            TryGetValue(id, out var satisfactionInfluence))
                    {
                        int modifyValue = config.GetmModifyValue(satisfactionInfluence.value);
                        totalModifyValue += modifyValue;
                        if (modifyValue != 0)
                        {
                            staffCnt++;
                        }
                    }
                }

                // A cause whose converted values are all zero gets no row.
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

                    // Both branches build the same count text and differ only in colours; a total
                    // of exactly zero falls here and shows as good.
                    if (totalModifyValue >= 0)
                    {
                        desc_value = staffCnt.ToString() + Framework.I18nMgr.GetText("人");
                        color_value = ColorPlatteUtil.GlobalTable.KeyColor_good;
                        cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                    }


                    cell.SetData(config.GetReason(), "", desc_value, color_value);

                    // Listeners from an earlier refresh are cleared before adding, so a reused
                    // cell holds one handler for its current cause.
                    cell.btn.onClick.RemoveAllListeners();
                    // The lambda captures this iteration's id, so each row traces its own cause.
                    cell.btn.onClick.AddListener((() => { TraceSatisfactionModifyer(id); }));
                    // The parent is set again on every refresh, not only when CreateElement builds
                    // the cell.
                    cell.transform.SetParent(SatisfactionModifyerRoot);
                }
            }
        }
    }


    /// <summary>
    /// Factory for new rows: it instantiates the named UI prefab on MiddleUI, parents it under the
    /// root and resets local scale to one, because reparenting keeps world scale.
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
    /// One cursor is shared by all causes, so tracing a different cause starts from the previous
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

        // Clamping keeps the cursor inside a list that has shrunk or is shorter than the last one
        // traced; for example, 5 with 3 entries becomes 2.
        i = Mathf.Clamp(i, 0, list.Count - 1);

        var entity = list[i];
        // A null entry selects nothing, but the cursor still advances.
        if (entity != null)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(entity);
            Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus();
        }

        i++;
        // Past the last index the cursor wraps, so with three characters successive clicks focus
        // 0, 1, 2, 0.
        if (i > list.Count - 1)
        {
            i = 0;
        }
    }
}
