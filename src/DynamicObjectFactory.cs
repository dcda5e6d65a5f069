/*
 * Wraps an object or a type in a reflection-based DynamicObject, so members, including non-public
 * and static ones, can be read, written and called by name or through the dynamic keyword. Factory
 * methods either build a new wrapper or return one cached per Type for the whole process. A
 * wrapper's Target can be swapped, so one cached wrapper serves many instances of a type. Each
 * wrapper caches resolved members by name, and its binder overrides forward to the string-based
 * TryGet, TrySet and TryInvoke. Extension methods add typed reads, typed construction and a
 * chaining Target setter.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 动态对象实例化工厂
/// </summary>
public static class DynamicObjectFactory
{
    /// <summary>
    /// Per-type cache, created on first use and only ever added to.
    /// </summary>
    private static Dictionary<Type, IDynamicObjectWrapper> dynamicObjectWrapperDict;

    /// <summary>
    /// 得到或创建一个全局业务静态的对象
    /// </summary>
    public static IDynamicObjectWrapper GetOrCreateSingletonDynamicObject<T>()
    {
        return GetOrCreateSingletonDynamicObject(typeof(T));
    }
    /// <summary>
    /// An unknown type name makes Assembly.GetType return null, so this returns null.
    /// </summary>
    public static IDynamicObjectWrapper GetOrCreateSingletonDynamicObject(Assembly assembly, string typeFullName)
    {
        return GetOrCreateSingletonDynamicObject(assembly.GetType(typeFullName));
    }
    public static IDynamicObjectWrapper GetOrCreateSingletonDynamicObject(Type type)
    {
        if (type == null)
            return null;
        dynamicObjectWrapperDict ??= new();

        // Every caller asking for the same type gets the same wrapper, including whatever Target
        // was last assigned to it.
        if (dynamicObjectWrapperDict.TryGetValue(type, out IDynamicObjectWrapper wrapper))
        {
            return wrapper;
        }
        wrapper = CreateDynamicObject(type);
        dynamicObjectWrapperDict[type] = wrapper;
        return wrapper;
    }

    /// <summary>
    /// 创建一个不会重复读取<see cref="UnityEngine"/>内部对象<br/>
    /// 而是直接利用程序集中的类读取对象
    /// </summary>
    public static IDynamicObjectWrapper CreateDynamicObject<T>()
    {
        return CreateDynamicObject(typeof(T));
    }
    public static IDynamicObjectWrapper CreateDynamicObject(Assembly assembly, string typeFullName)
    {
        return CreateDynamicObject(assembly.GetType(typeFullName));
    }
    public static IDynamicObjectWrapper CreateDynamicObject<T>(T obj)
    {
        return CreateDynamicObject(typeof(T), obj);
    }
    /// <summary>
    /// obj may stay null for static members, or be set later through Target.
    /// </summary>
    public static IDynamicObjectWrapper CreateDynamicObject(Type type, object obj = null)
    {
        if (type == null)
            return null;
        return new DynamicObjectWrapper(type, obj);
    }

    // 创建一个动态对象包装器，用于访问和修改对象的属性和方法
    private class DynamicObjectWrapper : DynamicObject, IDynamicObjectWrapper
    {
        public object Target { get; set; }

        /// <summary>
        /// Returns the wrapper itself. A variable typed dynamic then routes member access through
        /// the overrides below.
        /// </summary>
        public Type Type => targetType;
        public object DO => this;

        // 属性或方法字典，储存属性或方法的名称和对应的反射对象
        private Dictionary<string, MemberInfo> singleMemberDict = new Dictionary<string, MemberInfo>();
        private Type targetType;
        /// <summary>
        /// Finds public and non-public members, both instance and static. FlattenHierarchy adds
        /// public and protected static members inherited from base types.
        /// </summary>
        private const BindingFlags defaultLookup = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        private const BindingFlags defaultConstructorLookup = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        #region 构造函数
        public DynamicObjectWrapper(Type targetType, object obj)
        {
            this.targetType = targetType;
            Target = obj;
        }
        #endregion

        /// <summary>
        /// 获取目标对象的属性或字段的值
        /// </summary>
        /// <param name="memberName">属性或字段的名称</param>
        /// <param name="value">属性或字段的值</param>
        /// <param name="valueType">返回的类型</param>
        public bool TryGet(string memberName, out object value, Type valueType)
        {
            // An empty name fails and returns the type's default, for example 0 for int or null
            // for a class.
            if (string.IsNullOrEmpty(memberName))
            {
                value = CreateDefaultValue(valueType);
                return false;
            }
            // Only successful lookups are cached, so an unknown name is searched again each time.
            // The cache is shared with TryInvoke, and a name cached here as a field makes
            // TryInvoke refuse to call it.
            if (!singleMemberDict.TryGetValue(memberName, out MemberInfo info))
            {
                var members = targetType.GetMember(memberName, MemberTypes.Property | MemberTypes.Field, defaultLookup);
                if (members.Length > 0)
                {
                    // When reflection returns several matches, the first one is used.
                    info = members[0];
                    singleMemberDict[memberName] = info;
                }
            }
            try
            {
                // A null info (no member found) or a cached MethodInfo matches neither case and
                // reaches the default return below.
                switch (info)
                {
                    case FieldInfo f:
                        // A null Target works for static members. For instance members the
                        // reflection call throws, and the error is logged.
                        value = f.GetValue(Target);
                        return true;
                    case PropertyInfo p:
                        value = p.GetValue(Target);
                        return true;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"获取成员变量失败: {ex}");
            }
            // valueType is used only for this default. A member value that is found is returned as
            // is, not converted.
            value = CreateDefaultValue(valueType);
            return false;
        }

        /// <summary>
        /// 设置目标对象的属性或字段的值
        /// </summary>
        /// <param name="memberName">属性或字段的名称</param>
        /// <param name="value">要设置的值</param>
        public bool TrySet(string memberName, object value)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                return false;
            }
            if (!singleMemberDict.TryGetValue(memberName, out MemberInfo info))
            {
                var members = targetType.GetMember(memberName, MemberTypes.Field | MemberTypes.Property, defaultLookup);
                if (members.Length > 0)
                {
                    info = members[0];
                    singleMemberDict[memberName] = info;
                }
            }

            try
            {
                switch (info)
                {
                    case FieldInfo f:
                        // A value of the wrong type makes SetValue throw, which is logged and
                        // returns false.
                        f.SetValue(Target, value);
                        return true;
                    case PropertyInfo p:
                        p.SetValue(Target, value);
                        return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"设置成员变量失败: {e}");
            }
            return false;
        }

        /// <summary>
        /// 调用目标对象的方法
        /// </summary>
        /// <param name="methodName">方法的名称</param>
        /// <param name="args">方法的参数</param>
        /// <param name="result">返回的类型</param>
        public bool TryInvoke(string methodName, object[] args, out object result, Type returnType)
        {
            // A method enters the cache only when its name has exactly one member, so a cached
            // call needs no overload choice.
            if (singleMemberDict.TryGetValue(methodName, out MemberInfo info))
            {
                // 如果字典中有记录就直接调用
                if (info is MethodInfo method)
                {
                    try
                    {
                        result = method.Invoke(Target, args);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"调用方法失败: {e}");
                        result = CreateDefaultValue(returnType);
                        return false;
                    }
                    return true;
                }
                else
                {
                    Debug.LogError($"{methodName}是一个成员名称，无法调用成员");
                    result = CreateDefaultValue(returnType);
                    return false;
                }
            }
            else
            {
                // 否则就根据名称、参数、返回值类型等条件选择合适的方法调用
                var members = targetType.GetMember(methodName, defaultLookup);
                foreach (var member in members)
                {
                    // The method's return type must be assignable to the requested type.
                    // Requesting object accepts both int and string returns.
                    if (member is MethodInfo m && returnType.IsAssignableFrom(m.ReturnType))
                    {
                        var methodParams = m.GetParameters();
                        // Overloads are told apart only by argument count and per-argument
                        // assignability, tried in the order reflection returns them.
                        if (methodParams.Length == args.Length) // 简单的参数匹配检查
                        {
                            bool paramsMatch = true;
                            for (int i = 0; i < methodParams.Length; i++)
                            {
                                var argType = args[i]?.GetType();
                                // A null argument matches any reference-type parameter. Against a
                                // value-type parameter, IsAssignableFrom(null) is false, so that
                                // overload is rejected.
                                if (argType != null || methodParams[i].ParameterType.IsValueType)
                                {
                                    if (!methodParams[i].ParameterType.IsAssignableFrom(argType))
                                    {
                                        paramsMatch = false;
                                        break;
                                    }
                                }
                            }
                            if (paramsMatch)
                            {
                                try
                                {
                                    result = m.Invoke(Target, args);
                                    // Cached only when the name is unambiguous, so overloaded
                                    // names always go through matching.
                                    if (members.Length == 1)
                                    {
                                        singleMemberDict[methodName] = m;
                                    }
                                    return true;
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError($"调用方法失败: {e}");
                                    // A call that throws ends the search instead of trying later
                                    // overloads.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            result = CreateDefaultValue(returnType);
            return false;
        }

        /// <summary>
        /// 创建一个标识类的新对象
        /// </summary>
        /// <returns>新创建的对象</returns>
        public object CreateNewInstance(params object[] args)
        {
            // 查找合适的构造函数
            var constructors = targetType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Constructors are matched the same way as methods in TryInvoke.
            foreach (var constructor in constructors)
            {
                var methodParams = constructor.GetParameters();
                if (methodParams.Length == args.Length)
                {
                    bool paramsMatch = true;
                    for (int i = 0; i < methodParams.Length; i++)
                    {
                        var argType = args[i]?.GetType();
                        if (argType != null || methodParams[i].ParameterType.IsValueType)
                        {
                            if (!methodParams[i].ParameterType.IsAssignableFrom(argType))
                            {
                                paramsMatch = false;
                                break;
                            }
                        }
                    }
                    if (paramsMatch)
                    {
                        try
                        {
                            return constructor.Invoke(args); // 调用构造函数创建实例
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"创建实例失败: {e}");
                            break;
                        }
                    }
                }
            }
            // No match, or a constructor that throws, gives a zero-filled struct for value types
            // and null otherwise.
            return CreateDefaultValue(targetType);
        }

        private static object CreateDefaultValue(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        // 尝试获取目标对象的属性
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // binder.ReturnType is the type the dynamic call site expects. Here it only shapes the
            // default value on failure.
            return TryGet(binder.Name, out result, binder.ReturnType);
        }

        // 尝试设置目标对象的属性
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            return TrySet(binder.Name, value);
        }

        // 尝试调用目标对象的方法
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            return TryInvoke(binder.Name, args, out result, binder.ReturnType);
        }
    }
}

public static class DynamicObjectWrapperEx
{
    public static TValue Get<TValue>(this IDynamicObjectWrapper dynamicObjectWrapper, string memberName)
    {
        if (dynamicObjectWrapper.TryGet(memberName, out object value, typeof(TValue)))
        {
            // The cast unboxes or downcasts. A stored value of another type throws
            // InvalidCastException.
            return (TValue)value;
        }
        // A missing member returns default(TValue), which looks the same as a stored default.
        // TryGet tells the two apart.
        return default;
    }
    public static bool TryGet<TValue>(this IDynamicObjectWrapper dynamicObjectWrapper, string memberName, out TValue value)
    {
        if (dynamicObjectWrapper.TryGet(memberName, out object v, typeof(TValue)))
        {
            value = (TValue)v;
            return true;
        }
        value = default;
        return false;
    }
    public static T CreateNewInstance<T>(this IDynamicObjectWrapper dynamicObjectWrapper, params object[] args)
    {
        // For a value-type target with no matching constructor, this casts the zero-filled struct
        // from CreateDefaultValue.
        return (T)dynamicObjectWrapper.CreateNewInstance(args);
    }
    public static IDynamicObjectWrapper U(this IDynamicObjectWrapper dynamicObjectWrapper, object obj)
    {
        // Retargets the wrapper and returns it for chaining, as in wrapper.U(obj).Get<int>(name).
        // With a cached wrapper this changes the target for every holder.
        dynamicObjectWrapper.Target = obj;
        return dynamicObjectWrapper;
    }
}
