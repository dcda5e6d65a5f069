namespace ProjectSchoolNs
{
    /// <summary>
    /// 模块场景编号，与 GameLoadingManager 的场景表一致：0 为游戏世界，1 为主菜单
    /// </summary>
    public enum CustomModuleScene
    {
        Game = 0,
        MainMenu = 1,
    }
}
