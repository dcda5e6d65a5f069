namespace ProjectSchoolNs
{
    /// <summary>
    /// 模块所在的场景编号（ModuleScene 用）：0 为游戏世界
    /// </summary>
    public enum Scene
    {
        Game = 0,
    }
}
