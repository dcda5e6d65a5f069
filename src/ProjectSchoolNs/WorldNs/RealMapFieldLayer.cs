namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 所有现实世界相关的图层（用于清理卫生、巡逻）
    /// </summary>
    public abstract class RealMapFieldLayer : MapFieldLayer
    {
    }
}
