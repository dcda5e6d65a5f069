/*
 * Furniture condition that passes when the instance's furniture has a FurnitureType equal to the
 * configured selector, compared with ==; on failure it writes no reason.
 */
using ProjectSchoolNs.WorldNs;
using Zennerix.Map.Object;

public class CheckFurnitureByType : FurnitureCondition
{
    public FurnitureTypeSelectorV2 furnitureType;
    public override void CheckCondition(FurnitureInstance furniture, ConditionResult conditionResult)
    {
        if (furniture.furniture.FurnitureType==furnitureType)
        {
            conditionResult.IsPassed = true;
            return;
        }
        conditionResult.IsPassed = false;
    }
}
