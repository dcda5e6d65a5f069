/*
 * Adds a typed callback event to action binds, plus a layer that hands the enable, disable and
 * update lifecycle to a pluggable interaction handler. Listeners register through SetCallback and
 * UnsetCallback, and the event is raised through InternalTriggerEvent with arguments built by
 * CreateEventArgs. The two-parameter class holds one handler. OnEnable falls back to
 * TryGetDefaultInteractionHandler when none was set, then calls Setup; OnDisable calls Shutdown,
 * and OnUpdate forwards frame time. Reset drops the handler, so a recycled bind obtains a fresh
 * default on its next enable.
 */
using UnityEngine;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 泛型协议绑定基类
    /// 它定义了协议需要实现的基础功能，如添加和移除事件回调、生命周期函数等。
    /// </summary>
    /// <typeparam name="TEventArgs">事件回调泛型参数</typeparam>
    public abstract class ActionBind<TEventArgs> : ActionBind where TEventArgs : InputActionEventArgs, new()
    {
        /// <summary>
        /// 触发回调事件
        /// </summary>
        public delegate void TriggerEvent(TEventArgs eventArgs);

        /// <summary>
        /// 触发后调用的事件
        /// </summary>
        public event TriggerEvent OnTrigger;

        /// <summary>
        /// 添加回调函数，当事件触发后会调用添加的回调函数
        /// </summary>
        /// <param name="callback">要添加的回调函数</param>
        /// <returns></returns>
        public ActionBind<TEventArgs> SetCallback(TriggerEvent callback)
        {
            // Delegates combine with duplicates, so adding the same callback twice makes it run
            // twice per trigger; the bind is returned for chaining.
            this.OnTrigger += callback;
            return this;
        }

        /// <summary>
        /// 移除回调函数
        /// </summary>
        /// <param name="callback">要移除的回调函数</param>
        /// <returns></returns>
        public ActionBind<TEventArgs> UnsetCallback(TriggerEvent callback)
        {
            // Removes one registration of the callback; removing one that was never added leaves
            // the event unchanged.
            this.OnTrigger -= callback;
            return this;
        }


        /// <summary>
        /// 内部函数，用于给子类调用
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void InternalTriggerEvent(TEventArgs eventArgs)
        {
            // With no subscribers the event is null and nothing is invoked.
            this.OnTrigger?.Invoke(eventArgs);
        }


        /// <summary>
        /// 创建事件参数
        /// </summary>
        /// <returns></returns>
        protected virtual TEventArgs CreateEventArgs()
        {
            // The new() constraint lets the base build a fresh instance on every call; subclasses
            // may override to supply another.
            return new TEventArgs();
        }
    }


    /// <summary>
    /// 协议绑定的泛型基类
    /// </summary>
    /// <typeparam name="TActionBind">协议绑定类型本身，用于传递给 IActionBindInteractionHandler 的泛型参数</typeparam>
    /// <typeparam name="TEventArgs">事件回调参数泛型</typeparam>
    public abstract class ActionBind<TActionBind, TEventArgs> : ActionBind<TEventArgs> 
        where TEventArgs : InputActionEventArgs, new()
    {
        /// <summary>
        /// 交互处理器
        /// </summary>
        private IActionBindInteractionHandler<TActionBind> handler;

        /// <summary>
        /// 获取交互处理器
        /// </summary>
        public IActionBindInteractionHandler<TActionBind> Handler => this.handler;

        /// <summary>
        /// 设置交互处理器
        /// </summary>
        /// <param name="handler">交互处理器</param>
        /// <returns></returns>
        public virtual ActionBind<TActionBind, TEventArgs> SetHandler(IActionBindInteractionHandler<TActionBind> handler)
        {
            this.handler = handler;
            // Only links the handler to this bind; its Setup runs on the next OnEnable, not here.
            handler.InitActionBind(this);
            return this;
        }



        protected sealed override void OnEnable()
        {
            // The out argument writes straight into the field, and the default is only asked for
            // when SetHandler gave nothing, so an explicit handler always wins.
            if (this.handler == null && this.TryGetDefaultInteractionHandler(out this.handler))
            {
                this.handler.InitActionBind(this);
            }

            // Without a handler, enabling does nothing more.
            if (this.handler == null)
            {
                return;
            }
            this.handler.Setup();
        }

        protected sealed override void OnDisable()
        {
            if (this.handler == null)
            {
                return;
            }
            // Shutdown clears the handler's setup flag, so later Update calls are ignored until
            // the next Setup.
            this.handler.Shutdown();
        }

        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            // The handler is updated after the base update, and a missing handler is skipped.
            this.handler?.Update(deltaTime);

        }

        /// <summary>
        /// 尝试获取默认的交互处理器
        /// </summary>
        /// <param name="interactionHandler">交互处理器</param>
        /// <returns>如果得到了处理器则返回 true，否则返回 false</returns>
        protected virtual bool TryGetDefaultInteractionHandler(out IActionBindInteractionHandler<TActionBind> interactionHandler)
        {
            interactionHandler = null;
            return false;
        }

        protected override void Reset()
        {
            base.Reset();
            // Reset runs when the pool recycles the bind; together with the base clearing
            // isInited, the next Enable runs OnInit again and picks up a new default handler.
            this.handler = null;
        }
    }
}
