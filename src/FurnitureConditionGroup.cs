/*
 * Checks the context's check object against furniture conditions and combines them by
 * ConditionCheckType. The object must be a FurnitureInstance; a missing or other object fails with
 * a localized reason. All children write into one pooled result whose builder is the context's.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;

/// <summary>
/// 家具条件组
/// </summary>
public class FurnitureConditionGroup : ConditionnGroup
{
    public FurnitureCondition[] characterCondition;

    public override void CheckCondition(ConditionContext conditionContext, ConditionResult result)
    {
        // With no conditions the loop never runs, so an empty Or group fails and an empty AND or
        // NOT group passes.
        result.IsPassed = StartsPassed;

        if (conditionContext.CheckObject == null)
        {
            result.IsPassed = false;
            result.Sb?.AppendLine(Framework.I18nMgr.GetText("检测的物体不存在"));
            return;
        }

        FurnitureInstance entity = conditionContext.CheckObject as FurnitureInstance;
        if (entity == null)
        {
            result.IsPassed = false;
            result.Sb?.AppendLine(Framework.I18nMgr.GetText("检测的物体不是家具"));
            return;
        }

        using (var context = conditionContext.TakeResultScope())
        {
            foreach (FurnitureCondition condition in characterCondition)
            {

                // The same pooled result is handed to every child; the furniture checks shown set
                // IsPassed on every path, so no earlier value survives.
                var conditionResult = context.Result;
                condition.CheckCondition(entity, conditionResult);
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
