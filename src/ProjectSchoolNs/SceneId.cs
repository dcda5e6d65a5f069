namespace ProjectSchoolNs
{
    /// <summary>
    /// 场景编号常量（ModuleScene 用）：Strategy 为经营地图，即游戏世界
    /// </summary>
    public static class SceneId
    {
        public const int Strategy = (int)Scene.Game;
    }
}
