using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 地图上的可选物体，选中时优先用它自己的检视面板（学生来源、地块、校外区块…）
    /// </summary>
    public interface I_FirstCustomInspectorObject : I_CustomInspectorObject
    {
    }
}
