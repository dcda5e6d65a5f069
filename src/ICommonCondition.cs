using FrameworkNs;
using System;
using UnityEngine;

public interface ICommonCondition
{
    event Action OnValueChanged;
    /// <summary>
    /// 条件是否为真
    /// </summary>
    public bool IsTrue { get; set; }
    /// <summary>
    /// 条件启动时
    /// </summary>
    void OnStart();
    /// <summary>
    /// Update是调用
    /// </summary>
    void Check();
    /// <summary>
    /// 条件结束时
    /// </summary>
    void OnEnd();
}
public interface ICommonConditionMessage
{
    bool TryGetMessage(out string message);
}
