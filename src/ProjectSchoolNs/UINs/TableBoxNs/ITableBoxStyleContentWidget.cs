/*
 * Content widget of a table box style, with a visibility toggle.
 */
namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface ITableBoxStyleContentWidget
    {
        void SetVisible(bool isVisible);
    }
}
