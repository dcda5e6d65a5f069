/*
 * Comparers bound to an IComparableTableBox; the typed variant adds no members.
 */
namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface ITableBoxDataComparer
    {
        void SetTableBox(IComparableTableBox tableBox);
    }

    public interface ITableBoxDataComparer<TData> : ITableBoxDataComparer
    {
    }
}
