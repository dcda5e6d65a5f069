/*
 * Declares a public list view cell class that has no members and no behavior.
 */
namespace ProjectSchoolNs.UINs.ListViewNs
{
    public class DragableListViewCell
    {
    }
}
