/// <summary>
/// 角色绘制组的 ControlID：普通角色部件用 0 号几何配置，第三方（模组）角色部件用运行时生成的
/// 100 号配置（CharacterPartMod.CustomGeoConfigId）
/// </summary>
public enum GPUInstanceDrawerMode
{
    PerCube = 0,
    Thridparty = 100,
}
