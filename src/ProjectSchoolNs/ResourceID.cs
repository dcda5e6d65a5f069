namespace ProjectSchoolNs
{
    /// <summary>
    /// 资源名：枚举名即资源的键（ToString 后交给 ObjectTable / SpriteTable 读取）
    /// </summary>
    public enum ResourceID
    {
        I_平铺小按钮,
        I_icon_clubDevelop_small,
        I_icon_ManagementStress_01,
    }
}
