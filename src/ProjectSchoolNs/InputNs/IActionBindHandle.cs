/*
 * Lets an object own one ActionBind that it can install or remove, and report that bind to
 * collectors through IActionBindHolder. The generic interface narrows the bind to a concrete type
 * and forwards it to the base property, so the default GetActionBinds works for both.
 * SetupOrShutdown calls Setup or Shutdown and reports whether the bind's enabled state changed.
 */
using System.Collections.Generic;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.InputNs
{
    public interface IActionBindHandle : IActionBindHolder
    {
        /// <summary>
        /// 动作绑定接口句柄持有者对象
        /// </summary>
        object Holder { get; }
        
        /// <summary>
        /// 是否可以启用操作绑定
        /// </summary>
        bool CanEnable { get; }
        
        /// <summary>
        /// 动作绑定处理句柄
        /// </summary>
        ActionBind ActionBind { get; }

        /// <summary>
        /// 安装操作绑定处理句柄
        /// </summary>
        void Setup();
        
        /// <summary>
        /// 卸载操作绑定处理句柄
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Adds the bind only if it exists, is enabled and shares at least one device bit with the
        /// request; e.g. a bind mask of 0b01 against a requested 0b10 ANDs to 0, so it is skipped.
        /// </summary>
        void IActionBindHolder.GetActionBinds(ICollection<ActionBind> actionBinds, InputDeviceMask inputDeviceMask)
        {
            var bind = ActionBind;
            if (bind == null || !bind.IsEnabled) return;
            if ((bind.ActionDescriptionInfo.DeviceMask & inputDeviceMask) == 0) return;
            actionBinds.Add(bind);
        }
    }

    public interface IActionBindHandle<out TActionBind> : IActionBindHandle, IActionBindHolder
        where TActionBind : ActionBind
    {
        /// <summary>
        /// 动作绑定处理句柄
        /// </summary>
        new TActionBind ActionBind { get; }

        /// <summary>
        /// Lets non-generic callers, including GetActionBinds, reach the typed bind.
        /// </summary>
        ActionBind IActionBindHandle.ActionBind => ActionBind;
    }

    public static class ActionBindHandleEx
    {
        /// <summary>
        /// 安装或者卸载操作绑定处理句柄
        /// </summary>
        /// <param name="isSetup">是否安装键线处理句柄</param>
        /// <returns>处理状态是否发生变化</returns>
        public static bool SetupOrShutdown(this IActionBindHandle actionBindHandle, bool isSetup)
        {
            var wasEnabled = actionBindHandle.ActionBind.IsEnabled;
            
            if (isSetup)
            {
                actionBindHandle.Setup();
            }
            else
            {
                actionBindHandle.Shutdown();
            }

            // False when IsEnabled reads the same before and after the Setup or Shutdown call.
            return actionBindHandle.ActionBind.IsEnabled != wasEnabled;
        }
    }
}
