/*
 * Data edit panel that adds a RefreshAppearance call.
 */
using ProjectSchoolNs.UINs.DataEditNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    public interface ICharacterAppearanceEditorPanel : IDataEditPanel
    {
        void RefreshAppearance();
    }
}
