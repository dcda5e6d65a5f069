/*
 * Shows a character's four base properties in property cells, and only while the character's job
 * is Student; for any other job the whole widget is hidden. When the bound character changes, the
 * widget unsubscribes RefreshUI from the old character's OnBasePropertyChanged event and
 * subscribes it on the new one, so later property changes redraw the cells. Each cell gets the
 * current value, the bonus over the raw value, a fixed 0–100 range and a tooltip builder.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

public class CharacterAbilityWidgetV2 : DataUIBase<Character>
{
    public CommonPropertyCellV2 memory;
    public CommonPropertyCellV2 intelligence;
    public CommonPropertyCellV2 perceptivity;
    public CommonPropertyCellV2 corporeity;
    protected override void BeforeChangeData(Character oldData)
    {
        base.BeforeChangeData(oldData);
        if (oldData == null) { return; }
        oldData.OnBasePropertyChanged -= RefreshUI;
        oldData.OnBasePropertyChanged -= RefreshUI;
    }

    protected override void AfterChangeData(Character newData)
    {
        base.AfterChangeData(newData);
        if (newData == null) { return; }
        newData.OnBasePropertyChanged += RefreshUI;
    }

    protected override void RefreshUI(Character data)
    {
        if (data == null) { return; }
        // Non-students get no ability panel at all, and the cells below are not touched.
        if (data.Job is Student == false)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        // The second argument is the bonus over the raw value, e.g. Value 62 and RawValue 50 give
        // a bonus of 12.
        perceptivity.SetValue(data.baseProperty.perceptivity.Value, data.baseProperty.perceptivity.Value - data.baseProperty.perceptivity.RawValue, minValue: 0, maxValue: 100, showMaxValue: true);
        intelligence.SetValue(data.baseProperty.intelligence.Value, data.baseProperty.intelligence.Value - data.baseProperty.intelligence.RawValue, minValue: 0, maxValue: 100, showMaxValue: true);
        memory.SetValue(data.baseProperty.memory.Value, data.baseProperty.memory.Value - data.baseProperty.memory.RawValue, minValue: 0, maxValue: 100, showMaxValue: true);
        corporeity.SetValue(data.baseProperty.corporeity.Value, data.baseProperty.corporeity.Value - data.baseProperty.corporeity.RawValue, minValue: 0, maxValue: 100, showMaxValue: true);


        // Each lambda captures only the property type, so GetTips runs when the cell asks for a
        // tooltip, not during this refresh.
        perceptivity.overwrideGetTips = () => GetTips(BasePropertyType.Perceptivity);
        intelligence.overwrideGetTips = () => GetTips(BasePropertyType.Intelligence);
        memory.overwrideGetTips = () => GetTips(BasePropertyType.Memory);
        corporeity.overwrideGetTips = () => GetTips(BasePropertyType.Corporeity);
    }
    private GameObject GetTips(BasePropertyType basePropertyType)
    {
        // Takes a CommonPropertyTips instance from ObjectTable on the middle UI layer, fills in
        // title, type label and description for the property, and hands back its GameObject to the
        // cell.
        var tips = ObjectTable.GetUIDataInstanceComponment<CommonPropertyTips>("CommonPropertyTips",UILayer.MiddleUI);
        tips.TitleText.text = TextTable.BasePropertyDicText(basePropertyType);
        tips.TypeText.text = FrameworkNs.Framework.I18nMgr.GetText("基础属性");
        tips.DesText.text = TextTable.GetBasePropertyDes(basePropertyType);
        return tips.gameObject;
    }
}
