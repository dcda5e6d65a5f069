/*
 * Routes the handler interface to protected Setup, Shutdown and OnUpdate that subclasses fill in.
 * InitActionBind stores the typed bind, and the isSetup flag makes OnUpdate run only between Setup
 * and Shutdown.
 */
using UnityEngine;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 协议绑定交互处理器抽象类
    /// 用于处理协议绑定本身的初始化，生命周期及更新事件等
    /// </summary>
    /// <typeparam name="TActionBind">协议绑定类型本身，它必须继承自 ActionBind</typeparam>
    public abstract class ActionBindInteractionHandler<TActionBind> : IActionBindInteractionHandler<TActionBind> 
        where TActionBind : ActionBind
    {
        /// <summary>
        /// 是否已设置
        /// </summary>
        protected bool isSetup = false;

        /// <summary>
        /// 协议对象
        /// </summary>
        protected TActionBind actionBind;

        /// <summary>
        /// 设置处理器
        /// </summary>
        protected abstract void Setup();

        /// <summary>
        /// 关闭处理器
        /// </summary>
        protected abstract void Shutdown();

        /// <summary>
        /// 处理器的更新事件
        /// </summary>
        /// <param name="deltaTime"></param>
        protected virtual void OnUpdate(float deltaTime)
        {
        }



        void IActionBindInteractionHandler.InitActionBind(ActionBind actionBind)
        {
            // The as cast gives null when the bind is not a TActionBind.
            this.actionBind = actionBind as TActionBind;
        }

        void IActionBindInteractionHandler.Setup()
        {
            // The flag is raised before the subclass Setup runs.
            this.isSetup = true;
            this.Setup();
        }

        void IActionBindInteractionHandler.Update(float deltaTime)
        {
            // Updates arriving before Setup or after Shutdown are dropped.
            if (!this.isSetup)
            {
                return;
            }
            this.OnUpdate(deltaTime);
        }

        void IActionBindInteractionHandler.Shutdown()
        {
            this.isSetup = false;
            this.Shutdown();
        }
    }
}
