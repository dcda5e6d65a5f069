using System.Collections.Generic;
using FrameworkNs.PoolNs;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 动作绑定接口
    /// </summary>
    public abstract class ActionBind : IPoolObject
    {
        /// <summary>
        /// 输入控制器
        /// </summary>
        protected PlayerInputControl playerInputControl;

        /// <summary>
        /// 是否已初始化
        /// </summary>
        protected bool isInited;

        /// <summary>
        /// 是否已绑定
        /// </summary>
        protected bool isEnabled;

        /// <inheritdoc cref="ActionDescriptionInfo"/>
        protected ActionDescriptionInfo actionDescriptionInfo;

        /// <summary>
        /// 当初始化时
        /// </summary>
        protected abstract void OnInit();

        /// <summary>
        /// 获取输入动作
        /// </summary>
        /// <param name="inputActions"></param>
        public abstract void GetInputActions(ICollection<InputAction> inputActions);

        /// <summary>
        /// 当绑定时
        /// </summary>
        protected abstract void OnEnable();

        /// <summary>
        /// 当解绑时
        /// </summary>
        protected abstract void OnDisable();

        /// <summary>
        /// 是否已绑定
        /// </summary>
        public bool IsEnabled => isEnabled;

        /// <inheritdoc />
        public bool IsInteractable => isInteractable;

        /// <summary>
        /// 是否可以显示
        /// </summary>
        public virtual bool CanDisplay => true;

        /// <summary>
        /// 优先级
        /// </summary>
        public float Priority { get; set; }

        /// <summary>
        /// 过滤标志
        /// </summary>
        public string Flag { get; set; }

        /// <summary>
        /// 是否可交互
        /// </summary>
        protected bool isInteractable = true;

        protected ActionBind()
        {
            // Runs in the base constructor, before derived fields are initialised, so the default
            // priority must not depend on them.
            this.Priority = ActionBindUtil.GetActionBindDefaultPriority(this);
        }

        /// <inheritdoc cref="ActionDescriptionInfo"/>
        public ActionDescriptionInfo ActionDescriptionInfo => actionDescriptionInfo;

        /// <inheritdoc cref="PlayerInputControl"/>
        public void SetInputControl(PlayerInputControl playerInputControl)
        {
            this.playerInputControl = playerInputControl;
        }

        /// <summary>
        /// 设置自身描述信息
        /// </summary>
        /// <param name="actionDescriptionInfo"></param>
        /// <returns></returns>
        public ActionBind SetDescription(ActionDescriptionInfo actionDescriptionInfo)
        {
            this.actionDescriptionInfo = actionDescriptionInfo;
            return this;
        }
        
        /// <summary>
        /// 设置动作是否可交互
        /// </summary>
        /// <param name="isInteractable"></param>
        /// <returns></returns>
        public ActionBind SetInteractable(bool isInteractable)
        {
            this.isInteractable = isInteractable;
            return this;
        }

        /// <summary>
        /// 绑定动作
        /// </summary>
        public void Enable()
        {
            // OnInit runs once per lifetime and again only after a pool recycle resets isInited.
            if (!isInited)
            {
                isInited = true;
                OnInit();
            }

            if (isEnabled)
            {
                return;
            }

            isEnabled = true;
            OnEnable();
        }

        /// <summary>
        /// 解绑绑定动作
        /// </summary>
        public void Disable()
        {
            // Idempotent, so repeated Disable calls from shutdown and pruning do not call
            // OnDisable twice.
            if (!isEnabled)
            {
                return;
            }

            isEnabled = false;
            OnDisable();
        }

        /// <inheritdoc cref="OnUpdate"/>
        public void Update(float deltaTime)
        {
            OnUpdate(deltaTime);
        }
        
        /// <summary>
        /// 当更新时
        /// </summary>
        /// <param name="deltaTime"></param>
        protected virtual void OnUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// 重置
        /// </summary>
        protected virtual void Reset()
        {
            // Only the init flag is reset; isEnabled is left unchanged, so callers should disable
            // before recycling.
            isInited = false;
        }

        void IPoolObject.OnTake()
        {
        }

        void IPoolObject.OnRecycle()
        {
            Reset();
        }
    }
}
