/// <summary>
/// 时间轴片段资源，片段行为（IClipBehaviour）由它初始化
/// </summary>
public interface IClipAsset
{
}
