/*
 * Passes when the map's current season equals the configured season; the check object is ignored
 * and no reason is written.
 */
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using ProjectSchoolNs.WorldNs.SeasonNs;

public class CheckSeasonCondition : GlobalCondition
{
    public Season season;
    public override void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        conditionResult.IsPassed = Module<MapModule>.Instance.SeasonModule.CurrentSeason == season;
    }
}
