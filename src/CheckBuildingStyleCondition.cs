/*
 * Passes when the school module's unlocked building styles contain buildingStyle, or when they do
 * not if reverse is set; the check object is ignored and no reason text is written.
 */
using ProjectSchoolNs.SchoolNs;
using FrameworkNs;
using Zennerix.Map.Object;
using System.Linq;

public class CheckBuildingStyleCondition : GlobalCondition
{
    [BuildingStyleSelecterAttribute]
    public int buildingStyle;
    public bool reverse;
    public override void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        if (reverse)
        {
            conditionResult.IsPassed = !Module<SchoolModule>.Instance.UnlockBuildingStyles.Contains(buildingStyle);
        }
        else
        {
            conditionResult.IsPassed = Module<SchoolModule>.Instance.UnlockBuildingStyles.Contains(buildingStyle);

        }
    }

}
