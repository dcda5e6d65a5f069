
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 行为绑定的交互处理，一般用于更新功能事件的开始/结束
    /// </summary>
    public interface IActionBindInteractionHandler
    {
        /// <summary>
        /// Called with the bind before Setup; Update and Shutdown follow.
        /// </summary>
        void InitActionBind(ActionBind actionBind);
        void Setup();
        void Update(float deltaTime);
        void Shutdown();
    }

    /// <summary>
    /// The handler of one kind of bind; TActionBind is the bind type itself.
    /// </summary>
    public interface IActionBindInteractionHandler<TActionBind> : IActionBindInteractionHandler
    {
    }
}
