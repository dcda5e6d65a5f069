/*
 * Base for checks run against one FurnitureInstance by FurnitureConditionGroup.
 */
using ProjectSchoolNs.WorldNs;
public abstract class FurnitureCondition
{
    public abstract void CheckCondition(FurnitureInstance furniture, ConditionResult conditionResult);
}
