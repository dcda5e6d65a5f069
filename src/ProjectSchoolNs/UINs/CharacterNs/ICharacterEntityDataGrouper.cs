using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    /// <summary>
    /// 角色表格的分组方式（按职业、班级等把角色分成若干组显示）
    /// </summary>
    public interface ICharacterEntityDataGrouper : IViewDataGrouper<CharacterEntity, CharacterEntityGroupContext>
    {
    }
}
