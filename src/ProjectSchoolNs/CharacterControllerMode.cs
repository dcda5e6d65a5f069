namespace ProjectSchoolNs
{
    /// <summary>
    /// 角色控制器工作状态
    /// </summary>
    public enum CharacterControllerMode
    {
        Normal,      // 常规状态
        Interactive, // 交互状态
        Talk,        // 交谈状态
        EventCircle, // 事件循环队列正在处理状态
    }
}
