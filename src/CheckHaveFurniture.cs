/*
 * Counts furniture of FurnitureType from a provider and passes when the count reaches minCount,
 * appending a localized reason otherwise. The provider is the map's furniture submodule when
 * global is set; otherwise it is the check object if that is an I_FurnitureProvider, and the map
 * submodule again if it is not. After deserialization, a FurnitureTypeID of 0 is taken from the
 * hidden furniture field.
 */
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using UnityEngine;


public class CheckHaveFurniture : GlobalCondition,ISerializationCallbackReceiver
{
    [HideInInspector]
    public FurnitureTypeSelector furniture;
    public FurnitureTypeSelectorV2 FurnitureType;

    public bool global;

    public int minCount =1;
    public override void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        I_FurnitureProvider furnitureProvider;
        if (global)
        {
            furnitureProvider = Module<MapModule>.Instance.MapFurnitureSubModule;
        }
        else
        {

            furnitureProvider = conditionContext.CheckObject as I_FurnitureProvider;
            if (furnitureProvider == null)
            {
                furnitureProvider = Module<MapModule>.Instance.MapFurnitureSubModule;
            }
        }
        // A minCount of 0 is written back as 1, so the field itself changes on the first check;
        // for example, 0 becomes 1 and a count of 1 then passes.
        if (minCount == 0)
        {
            minCount = 1;
        }
        if (furnitureProvider.HaveFurniture(FurnitureType) >= minCount)
        {
            conditionResult.IsPassed = true;
            return;
        }
        conditionResult.IsPassed = false;
        conditionResult.Sb?.AppendLine(Framework.I18nMgr.GetFormartText("key需要家具条件", "需要家具：{0}", FurnitureType.furnitureTypeBlock.GetText()));
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        if (FurnitureType.FurnitureTypeID == 0)
        {
            FurnitureType.FurnitureTypeID = furniture.FurnitureTypeID;
        }
    }
}
