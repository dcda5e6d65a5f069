/*
 * Defines what a focus controller exposes: its sub-context, the input devices it accepts, enable
 * and disable control, and activation options. It also supplies a default provider method, so a
 * controller reports itself as its own controller. FocusControllerActiveOptions.Check decides by
 * mode whether a GameObject at a given depth passes: every object, only listed objects, all but
 * listed objects, or only depths up to a limit.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.InputNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public interface IFocusController : IFocusElement, IFocusControllerProvide
    {
        /// <summary>
        /// 所属子容器上下文
        /// </summary>
        FocusSubContainerContext FocusSubContainerContext { get; }
        
        /// <summary>
        /// 当前控制器的支持的输入设备类型
        /// </summary>
        InputDeviceMask ValidMask { get; }

        /// <summary>
        /// 当前控制器的支持的激活选项
        /// </summary>
        FocusControllerActiveOptions ActiveOptions { get; }

        /// <summary>
        /// 激活状态改变时
        /// </summary>
        event Action OnEnableStateChanged;

        /// <summary>
        /// 当被聚焦时自动激活当前控制器，在编辑器阶段用于控制添加的控制器游戏对象是否具有获取当前焦点的能力
        /// </summary>
        bool ActivateWhenFocused { get;}

        /// <summary>
        /// 焦点模式中当前控制器是否可激活
        /// </summary>
        bool CanActive { get; }

        /// <summary>
        /// 是否已启用
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// 开启控制
        /// </summary>
        void Enable();

        /// <summary>
        /// 关闭控制
        /// </summary>
        void Disable();

        // ReSharper disable once ConvertToAutoProperty
        void IFocusControllerProvide.GetFocusController(ICollection<IFocusController> focusControllers)
        {
            // Adds only this controller, so FocusUtil can collect controllers and other providers
            // through the same call.
            focusControllers.Add(this);
        }
    }

    /// <summary>
    /// Serializable, so Unity can store and edit it as a field of a component.
    /// </summary>
    [Serializable]
    public class FocusControllerActiveOptions
    {
        public enum ActiveMode
        {
            All, //控制当前容器下的所有控制器
            WhiteList, //白名单（在GameObject数组中）
            BlackList, // 黑名单（不在GameObject数组中）
            Depth, // 深度控制
        }

        /// <summary>
        /// 是否和子容器一致
        /// </summary>
        public bool EnableInSubContainer;

        /// <summary>
        /// 控制模式
        /// </summary>
        public ActiveMode Mode;

        /// <summary>
        /// 目标（白名单 黑名单）
        /// </summary>
        public GameObject[] GameObjects;

        /// <summary>
        /// 深度
        /// </summary>
        public int Depth;

        public bool Check(GameObject go, int depth)
        {
            // A missing or destroyed go fails in every mode, including All.
            if(!go) return false;
            switch (Mode)
            {
                case ActiveMode.All:
                    return true;
                case ActiveMode.WhiteList:
                    // With a null or empty GameObjects array, WhiteList passes nothing and
                    // BlackList passes everything.
                    if (GameObjects is {Length: > 0 })
                    {
                        for (int i = 0; i < GameObjects.Length; i++)
                        {
                            if (GameObjects[i] == go)
                                return true;
                        }
                    }

                    return false;
                case ActiveMode.BlackList:
                    if (GameObjects is {Length: > 0 })
                    {
                        for (int i = 0; i < GameObjects.Length; i++)
                        {
                            if (GameObjects[i] == go)
                                return false;
                        }
                    }

                    return true;
                case ActiveMode.Depth:
                    // Example: with Depth 2, depths 0, 1 and 2 pass and 3 fails. A negative Depth
                    // rejects every non-negative depth.
                    return depth <= Depth;
                default:
                    // An enum value outside the four modes fails.
                    return false;
            }
        }
    }
}
