/*
 * Content widget that can hide its comparer and exposes that ITableBoxDataComparer.
 */
namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface IDataComparerTBSCW : ITableBoxStyleContentWidget
    {
        void HideComparer();

        ITableBoxDataComparer DataComparer { get; }
    }
}
