/*
 * Checks the context's check object against a list of character conditions and combines their
 * outcomes by the group's ConditionCheckType. Only a CharacterEntity can be checked, and a missing
 * or other object fails with a localized reason. With two or more entries, every child shares one
 * pooled ConditionResult whose builder is the context's own, so their reasons collect in one text.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;

/// <summary>
/// 角色条件组组
/// </summary>
public class CharacterConditionGroup : ConditionnGroup
{
    public CharacterCondition[] characterCondition;

    public override void CheckCondition(ConditionContext conditionContext, ConditionResult result)
    {
        // An empty list passes whatever the check type, unlike the other groups here, which fall
        // back to StartsPassed.
        result.IsPassed = true;
        if (characterCondition.Length == 0)
        {
            return;
        }

        result.IsPassed = StartsPassed;

        if (conditionContext.CheckObject == null)
        {
            result.IsPassed = false;
            result.Sb?.AppendLine(Framework.I18nMgr.GetText("检测的物体不存在"));
            return;
        }

        CharacterEntity entity = conditionContext.CheckObject as CharacterEntity;
        if (entity == null)
        {
            result.IsPassed = false;
            result.Sb?.AppendLine(Framework.I18nMgr.GetText("检测的物体不是角色"));
            return;
        }

        // One non-null entry writes directly into the caller's result and ConditionCheckType is
        // not consulted, so the group's outcome is that entry's outcome.
        if (characterCondition.Length == 1 && characterCondition[0] != null)
        {
            characterCondition[0].CheckCondition(entity, result);
            return;
        }

        using (var context = conditionContext.TakeResultScope())
        {
            foreach (CharacterCondition condition in characterCondition)
            {
                // Null entries are skipped, so a list holding only nulls ends at StartsPassed.
                if (condition == null)
                {
                    continue;
                }

                var conditionResult = context.Result;
                condition.CheckCondition(entity, conditionResult);
                // Example with AND over [pass, fail]: the first child leaves the loop running, the
                // second sets false and returns, and leaving the using block hands the pooled
                // result back.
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
