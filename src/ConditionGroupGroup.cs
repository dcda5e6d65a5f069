/// <summary>
/// 条件组级. 用于表示一组条件的关系
/// </summary>
public class ConditionGroupGroup : ConditionnGroup
{
    /// <summary>
    /// 条件组里的条件
    /// </summary>
    public ConditionnGroup[] conditions;

    public override void CheckCondition(ConditionContext conditionContext, ConditionResult result)
    {
        // The group starts at StartsPassed, and an empty conditions array leaves it there, so an
        // empty Or group fails and an empty AND or NOT group passes.
        result.IsPassed = StartsPassed;

        // One pooled result serves every child and is reused across them.
        using (var context = conditionContext.TakeResultScope())
        {
            foreach (var condition in conditions)
            {
                var conditionResult = context.Result;
                // The same context is passed down, so child groups see the same check object and
                // write reasons into the same builder.
                condition.CheckCondition(conditionContext, conditionResult);

                // Example with Or over fail, pass, fail: the second child sets true and returns,
                // and the third is never checked.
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

}
