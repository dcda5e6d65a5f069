/*
 * Base for conditions that take the whole context; subclasses implement CheckCondition and may
 * ignore the check object. IsPassed runs a check without reasons, GetMessage runs one with reasons
 * and returns only the text, and IsPassedFromContext shares a caller's context and builder.
 */
using System;
using FrameworkNs.PoolNs;

public abstract class GlobalCondition
{
    public abstract void CheckCondition(ConditionContext conditionContext, ConditionResult conditionResult);

    /// <summary>
    /// 检测.没有原因显示
    /// </summary>
    /// <param name="checkObject">检测的对象</param>
    /// <returns>是否符合条件</returns>
    public bool IsPassed(object checkObject = null)
    {
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            // Passing false gives no builder, so no reason text is collected.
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
    /// 获得原因
    /// </summary>
    public string GetMessage(object checkObject = null)
    {
        using (var context = ConditionContext.Pool.TakeScope())
        {
            var contextObj = context.Object;
            contextObj.Init(checkObject, true);
            using (var result = contextObj.TakeResultScope())
            {
                var resultObj = result.Result;
                CheckCondition(contextObj, resultObj);
                // Returns the collected text whether or not the check passed; it is built before
                // the pooled context gives its builder back.
                return resultObj.Sb.ToString();
            }
        }
    }

    /// <summary>
    /// 检测.根据设置判断是否显示原因
    /// </summary>
    /// <param name="conditionContext">检测的上下文</param>
    /// <returns>是否符合条件</returns>
    public bool IsPassedFromContext(ConditionContext conditionContext)
    {
        using (var result = conditionContext.TakeResultScope())
        {
            var resultObj = result.Result;
            CheckCondition(conditionContext, resultObj);
            return resultObj.IsPassed;
        }
    }

    public ConditionResult CheckCondition(ConditionContext conditionContext)
    {
        // This result does not come from the pool and its Sb stays null, so a condition's Sb?
        // lines are dropped.
        var result = new ConditionResult();
        CheckCondition(conditionContext, result);
        return result;
    }

}
