/*
 * Gives static, per-type access to the single wrapper that DynamicObjectFactory caches for T,
 * created on first use. Retargeting it here also retargets the wrapper any other caller got for T,
 * because they are the same object.
 */
using System.Dynamic;

/// <summary>
/// 单例动态对象包装器
/// </summary>
public struct SDOW<T>
{
    private static IDynamicObjectWrapper wrapper;

    public static IDynamicObjectWrapper Wrapper
    {
        get
        {
            wrapper ??= DynamicObjectFactory.GetOrCreateSingletonDynamicObject(typeof(T));
            return wrapper;
        }
    }
    public static dynamic DO => Wrapper.DO;

    public static bool HasTarget => Wrapper.Target != null;

    public static void UpdateTarget(object target)
    {
        Wrapper.Target = target;
    }

    /// <summary>
    /// 更新全动态对象的方法<br/>
    /// 等于：<see cref="SDOW{T}.Wrapper"/>的Target设置与get获取对象
    /// </summary>
    public static dynamic UpdateTargetD(object target)
    {
        Wrapper.Target = target;
        return DO;
    }
    public static IDynamicObjectWrapper UpdateTargetW(object target)
    {
        Wrapper.Target = target;
        // Returns the field, which the Wrapper getter above has just filled.
        return wrapper;
    }
}
