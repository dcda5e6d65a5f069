/*
 * Carries the state of one condition check: the object under test and an optional StringBuilder
 * that collects reasons. Contexts come from the lazily built static Pool, and results come from a
 * second static pool shared by every context. Callers take a context, call Init, then take a
 * ResultScope. Each result points its Sb at the context's builder, so every condition in a tree
 * writes its reasons into one text.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using System;
using System.Text;

public class ConditionContext : IPoolObject
{
    private static ObjectPool<ConditionContext> contextPool;
    public static ObjectPool<ConditionContext> Pool
    {
        get
        {
            if (contextPool == null)
            {
                contextPool = new ObjectPool<ConditionContext>(() => new ConditionContext(), null, null, null);
            }
            return contextPool;
        }
    }
    private static ObjectPool<ConditionResult> resultPool;
    private object checkObject;
    /// <summary>
    /// 检测对象
    /// </summary>
    public object CheckObject => checkObject;

    /// <summary>
    /// Null when the context was set up without messages; conditions write through Sb?. and so
    /// write nothing then.
    /// </summary>
    private StringBuilder sb;
    /// <summary>
    /// 字符串构建器
    /// </summary>
    public StringBuilder Sb => sb;

    internal ConditionContext()
    {
    }

    /// <summary>
    /// 使用发现显示原因
    /// </summary>
    public void Init(object checkObject, bool showMessage)
    {
        this.checkObject = checkObject;
        if (showMessage)
        {
            if (sb != null)
            {
                // Setting Length to 0 empties text left by an earlier check while keeping the
                // builder.
                sb.Length = 0;
            }
            else
            {
                sb = StringUtility.TakeStringBuilder();
            }
        }
        else
        {
            if (sb != null)
            {
                // Without messages, the builder goes back to StringUtility and Sb becomes null.
                StringUtility.Recycle(sb);
                sb = null;
            }
        }
    }

    /// <summary>
    /// 使用但不显示原因
    /// </summary>
    public void Init(object checkObject)
    {
        // Leaves the builder as it is, so whether reasons are kept depends on how the context was
        // last set up.
        this.checkObject = checkObject;
    }

    /// <summary>
    /// 获得结果
    /// </summary>
    public ResultScope TakeResultScope()
    {
        if (resultPool == null)
        {
            resultPool = new ObjectPool<ConditionResult>(() => new ConditionResult(), null, null, null);
        }
        // The result is taken here: a scope held in a using block is read-only, so a result taken
        // later would only land in a copy.
        return TakeResultScope(out _);
    }

    /// <summary>
    /// 获得结果
    /// </summary>
    public ResultScope TakeResultScope(out ConditionResult conditionResult)
    {
        if (resultPool == null)
        {
            resultPool = new ObjectPool<ConditionResult>(() => new ConditionResult(), null, null, null);
        }
        conditionResult = resultPool.TakeOne();
        // IsPassed is reset because a pooled result can still hold the flag from its last use.
        conditionResult.IsPassed = false;
        conditionResult.Sb = this.sb;
        return new ResultScope(this, conditionResult);
    }

    /// <summary>
    /// Disposable handle that owns one pooled result; the result must not be read after Dispose
    /// returns it to the pool.
    /// </summary>
    public struct ResultScope : IDisposable
    {
        private ConditionContext conditionContext;
        private ConditionResult t;
        public ResultScope(ConditionContext conditionContext)
        {
            this.conditionContext = conditionContext;
            this.t = null;
        }
        public ResultScope(ConditionContext conditionContext, ConditionResult conditionResult)
        {
            this.conditionContext = conditionContext;
            this.t = conditionResult;
        }
        public ConditionResult Result
        {
            get
            {
                // With the one-argument constructor, the result is taken on first read.
                if (t == null)
                {
                    t = resultPool.TakeOne();
                    t.IsPassed = false;
                    t.Sb = this.conditionContext.sb;
                }
                return t;
            }
        }
        public void Dispose()
        {
            if (t == null)
            {
                conditionContext = null;
                return;
            }
            resultPool.Recycle(t);
            t = null;
            conditionContext = null;
        }
    }



    public void OnTake() { }

    /// <summary>
    /// Returns the builder to StringUtility and drops the check object when the context itself is
    /// recycled.
    /// </summary>
    public void OnRecycle()
    {
        checkObject = null;
        if (sb != null)
        {
            StringUtility.Recycle(sb);
            sb = null;
        }
    }
}

/// <summary>
/// Outcome of one check: IsPassed is the flag, and Sb is a borrowed reference to the context's
/// builder that the result does not own.
/// </summary>
public class ConditionResult
{
    public bool IsPassed;
    public StringBuilder Sb;

    /// <summary>
    /// Splits into the pass flag and the collected text (null when nothing was written).
    /// </summary>
    public void Deconstruct(out bool isPassed, out string text)
    {
        isPassed = IsPassed;
        text = Sb?.ToString();
    }
}
