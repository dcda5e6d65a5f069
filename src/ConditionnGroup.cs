/*
 * Base for condition groups: a subclass implements the abstract CheckCondition and combines its
 * children by ConditionCheckType, and the overloads here wrap that call. Overloads taking an
 * object borrow a context from ConditionContext.Pool, call Init with or without reason text, and
 * read one pooled result before both scopes end. Overloads taking a context reuse the caller's
 * context and builder.
 */
using System;

/// <summary>
/// 条件级.用于表示条件和条件组的关系
/// </summary>
public abstract class ConditionnGroup : I_Condition
{
    /// <summary>
    /// 条件组之间的检测关系
    /// </summary>
    public ConditionCheckType ConditionCheckType;

    /// <summary>
    /// A group's result before its children are checked: AND and NOT pass, Or fails.
    /// </summary>
    protected bool StartsPassed => ConditionCheckType != ConditionCheckType.Or;

    public abstract void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult);

    /// <summary>
    /// 检测.显示不满足条件的，并返回是否满足和原因
    /// </summary>
    /// <param name="checkObject">检测参数</param>
    /// <returns>是否满足和不满足的原因</returns>
    public (bool, string) CheckCondition(object checkObject)
    {

        // Init with true gives the context a builder, so Sb is non-null when it is read below.
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            contextObj.Init(checkObject, true);
            using (var result = contextObj.TakeResultScope())
            {
                var resultObj = result.Result;
                CheckCondition(contextObj, resultObj);
                // Both values are read inside the using blocks, before the result and the context
                // go back to their pools.
                return (resultObj.IsPassed, resultObj.Sb.ToString());
            }
        }
    }

    /// <summary>
    /// 检测.没有原因显示
    /// </summary>
    /// <param name="checkObject">检测的对象</param>
    /// <returns>是否符合条件</returns>
    public bool IsPassed(object checkObject)
    {
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            // Without a builder the result's Sb is null, so reasons written with Sb? are skipped.
            contextObj.Init(checkObject, false);

            using (var result = contextObj.TakeResultScope())
            {
                var resultObj = result.Result;
                CheckCondition(contextObj, resultObj);
                return resultObj.IsPassed;

            }
        }
    }

    /// <summary>
    /// 检测.没有原因显示
    /// </summary>
    /// <returns>是否符合条件</returns>
    public bool IsPassed()
    {
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            // With a null check object, groups that require one, such as the character and
            // furniture groups, fail.
            contextObj.Init(null, false);
            using (var result = contextObj.TakeResultScope())
            {
                var resultObj = result.Result;
                CheckCondition(contextObj, resultObj);
                return resultObj.IsPassed;
            }
        }
    }

    /// <summary>
    /// 检测.根据设置判断是否显示原因
    /// <para>(需要在使用(using)中以获取)</para>
    /// </summary>
    /// <param name="checkObject">检测的对象</param>
    /// <param name="reason">原因</param>
    /// <returns>是否符合条件</returns>
    public bool IsPassed(object checkObject, out string reason)
    {
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            contextObj.Init(checkObject, true);

            using (var result = contextObj.TakeResultScope())
            {
                var resultObj = result.Result;
                CheckCondition(contextObj, resultObj);
                // The reason is copied out as a string here because the builder belongs to the
                // pooled context.
                reason = resultObj.Sb?.ToString();
                return resultObj.IsPassed;

            }
        }
    }

    /// <summary>
    /// 检测.根据设置判断是否显示原因
    /// </summary>
    /// <param name="conditionContext">检测的上下文</param>
    /// <returns>是否符合条件</returns>
    public bool IsPassed(ConditionContext conditionContext)
    {
        // The result shares the caller's builder, so reasons land in the caller's context text.
        using (var result = conditionContext.TakeResultScope())
        {
            var resultObj = result.Result;
            CheckCondition(conditionContext, resultObj);
            return resultObj.IsPassed;
        }
    }

    public bool IsPassed(ConditionContext conditionContext, ConditionResult conditionResult)
    {
        CheckCondition(conditionContext, conditionResult);
        return conditionResult.IsPassed;
    }

    public ConditionResult CheckCondition(ConditionContext conditionContext)
    {
        // This result does not come from the pool and its Sb stays null, so lines a group appends
        // to its own result are dropped, while children's pooled results still write into the
        // context's builder.
        var result = new ConditionResult();
        CheckCondition(conditionContext, result);
        return result;
    }

}
