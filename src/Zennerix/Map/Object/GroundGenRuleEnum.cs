namespace Zennerix.Map.Object
{
    public enum GroundGenRuleEnum
    {
        Default,
        Checkerboard, // 棋盘生成
        IntervalX,  // X轴定点间隔铺设 
        IntervalY,  // Y轴定点间隔铺设
        PointRandom, // 随机出现1~2次
        Surround, // 环绕生成 
        Tatami, // 三连横 / 两连竖 异榻榻米
        FourTypeRandom, // 四种类型随机出现非重复
        /// <summary>
        /// Berlin8 is pinned to 9, so value 8 is skipped and Tile becomes 10.
        /// </summary>
        Berlin8 = 9, // 柏林噪声图 
        Tile, // 瓦片生成
    }
}
