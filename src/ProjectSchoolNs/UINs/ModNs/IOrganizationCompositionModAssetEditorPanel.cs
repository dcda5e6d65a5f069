using ProjectSchoolNs.UINs.DataEditNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 编辑组织组合类模组资产（组织、社团）的面板，设施等子面板挂在它下面
    /// </summary>
    public interface IOrganizationCompositionModAssetEditorPanel : IDataEditPanel
    {
    }
}
