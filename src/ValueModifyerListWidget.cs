/*
 * Fills a container with one cell per value modifier history entry, plus split-line images for
 * entries of type Line. Cells and lines come from two reusable element containers created on first
 * use; each is made from a UI prefab and parented under Root. Entries can be filtered out by zero
 * value, ability surplus or final-value type. Each shown cell gets a signed, colour-coded value,
 * and its sibling index follows the entry's position in the list.
 */
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 详细Value列表-含竖线和修改符
/// </summary>
public class ValueModifyerListWidget : UIInfoWidget<System.Collections.Generic.List<ValueModifierHistory>>
{
    [SerializeField] private string valueElementCellName = "ValueElementCell_Influence";
    [SerializeField] private int siblingIndex = 0;
    public RectTransform Root;
    public bool hideZeroValue = false;
    public bool hideFinalValue = false;
    public bool hideAbilitySurplus = false;
    public bool RoundToInt = true;
    SimpleElementContainer<ValueElementCell_Influence> valueElementCells;
    SimpleElementContainer<Image> splitLines;

    public override void SetData(System.Collections.Generic.List<ValueModifierHistory> data)
    {
        // Created lazily so the containers exist before first use whether or not Awake order has
        // run.
        valueElementCells ??=
            new SimpleElementContainer<ValueElementCell_Influence>(CreateValueElementCell);

        splitLines ??=
            new SimpleElementContainer<Image>(CreateSplitLine);

        base.SetData(data);

        // The using blocks also wrap the early return for null data, so both scopes are closed on
        // every path.
        using (var scope1 = valueElementCells.InitVisibleElementByScope())
        using (var scope2 = splitLines.InitVisibleElementByScope())
        {
            if (data == null)
            {
                return;
            }

            for (int j = 0; j < data.Count; j++)
            {
                var valueModify = data[j];
                if (hideZeroValue && valueModify.value == 0)
                {
                    // Zero-valued Line and force0 entries are kept even when zero values are
                    // hidden, since they carry a divider or a forced zero rather than a value.
                    if(valueModify.type != ModifyType.Line && valueModify.type != ModifyType.force0)
                    {
                        continue;
                    }
                }

                if (hideAbilitySurplus && valueModify.type == ModifyType.abilitySurplus)
                {
                    continue;
                }

                if (hideFinalValue && valueModify.type == ModifyType.finalValue)
                {
                    continue;
                }

                if (valueModify.type == ModifyType.Line)
                {
                    var cell2 = scope2.TakeOne(true);
                    // The index uses the entry's position in data plus the offset, so skipped
                    // entries leave gaps, but the visual order still follows the list.
                    cell2.transform.SetSiblingIndex(j + siblingIndex);
                    continue;
                }

                // Checked after the Line case, so split lines need no display name while value
                // cells without one are dropped.
                if (string.IsNullOrEmpty(valueModify.DisplayName))
                {
                    continue;
                }

                var cell = scope1.TakeOne(true);
                cell.transform.localScale = Vector3.one;

                string displayValue = "";
                Color keyColor = default;
                // Negative values carry their own minus sign: with RoundToInt, -3.6 shows "-4";
                // otherwise it shows "-3.6".
                if (valueModify.value < 0)
                {
                    displayValue = RoundToInt ? Mathf.RoundToInt(valueModify.value).ToString() : valueModify.value.ToString("0.#");
                    keyColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
                }

                // force0 overrides the colouring chosen above, so a negative force0 entry still
                // shows "0" in the normal colours.
                if (valueModify.type == ModifyType.force0)
                {
                    displayValue = "0";
                    keyColor = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                    cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_commonColor;
                }
                else if (valueModify.value >= 0)
                {
                    // Non-negative values get an explicit plus sign: 2.44 shows "+2" when rounded
                    // and "+2.4" with the "0.#" format.
                    displayValue = "+" + (RoundToInt ? Mathf.RoundToInt(valueModify.value).ToString() : valueModify.value.ToString("0.#"));
                    keyColor = ColorPlatteUtil.GlobalTable.KeyColor_good;
                    cell.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                }

                cell.SetData(valueModify.DisplayName, valueModify.iconKey, displayValue, keyColor);
                cell.transform.SetSiblingIndex(j + siblingIndex);
            }
        }
    }

    Image CreateSplitLine()
    {
        var info = ObjectTable.GetUIDataInstance("UISplitLine", UILayer.MiddleUI);
        info.transform.SetParent(
            Root,
            false);
        return info.GetComponent<Image>();
    }

    ValueElementCell_Influence CreateValueElementCell()
    {
        var info = ObjectTable.GetUIDataInstance(valueElementCellName,
            UILayer.MiddleUI);
        var cell = info.GetComponent<ValueElementCell_Influence>();
        info.transform.SetParent(
            Root,
            false);
        return cell;
    }
}
