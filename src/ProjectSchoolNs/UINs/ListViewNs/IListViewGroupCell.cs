/*
 * Cell for a group row, with a settable IsFolded flag.
 */
namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IListViewGroupCell
    {
        public bool IsFolded { get; set; }
    }
}
