/// <summary>
/// 第三版 GPU 实例绘制（GPUInstanceDrawerGroupV3 的常驻实例）给外部的开关，全屏界面打开时关闭
/// </summary>
public static class GPUInstanceDrawerV3
{
    public static bool disableDrawer = false;
}
