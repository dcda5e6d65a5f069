/*
 * Furniture condition that passes only when the instance's furniture equals Templete by ==, and
 * otherwise fails with no reason text.
 */
using ProjectSchoolNs.WorldNs;

public class CheckFurnitureByTemplete : FurnitureCondition
{
    public Furniture Templete;
    public override void CheckCondition(FurnitureInstance furniture, ConditionResult conditionResult)
    {
        if (furniture.furniture==Templete)
        {
            conditionResult.IsPassed = true;
            return;
        }
        conditionResult.IsPassed = false;
    }
}
