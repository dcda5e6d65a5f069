using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 地图上的可选物体，选中时优先用它自己的检视面板（学生来源、地块、校外区块…）：the first-level custom inspector
    /// opens the panel its GetCustomInspectorPath names and hands it on through SetPanelData.
    /// </summary>
    public interface I_FirstCustomInspectorObject : I_Selecteable, I_CustomInspectorObject
    {
        I_Selecteable I_SelectableOctreeAgent.Selectable => this;
    }
}
