/// <summary>
/// 全局条件组
/// </summary>
public class GlobalConditionGroup : ConditionnGroup
{
    public GlobalCondition[] characterCondition;
    public override void CheckCondition(ConditionContext conditionContext, ConditionResult result)
    {
        result.IsPassed = StartsPassed;

        // A null or empty list leaves the StartsPassed value: Or fails, while AND and NOT pass.
        if (characterCondition == null||characterCondition.Length==0)
        {
            return;
        }
        foreach(var condition in characterCondition)
        {
            // The using declaration gives each child its own pooled result, handed back at the end
            // of the iteration or on return.
            using var context = conditionContext.TakeResultScope(out var conditionResult);

            // Global conditions get the group's context, so the check object and builder pass
            // through unchanged.
            condition.CheckCondition(conditionContext, conditionResult);
            // Example with NOT over two failing children: neither returns early, and the group
            // keeps true.
            switch (ConditionCheckType)
            {
                case ConditionCheckType.Or:
                    if (conditionResult.IsPassed)
                    {
                        result.IsPassed = true;
                        return;
                    }
                    break;
                case ConditionCheckType.AND:
                    if (!conditionResult.IsPassed)
                    {
                        result.IsPassed = false;
                        return;
                    }
                    break;
                case ConditionCheckType.NOT:
                    if (conditionResult.IsPassed)
                    {
                        result.IsPassed = false;
                        return;
                    }
                    break;
            }
        }
    }
}
