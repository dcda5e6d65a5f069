/*
 * Visibility and redraw contract; the contravariant generic form adds a typed SetData.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IDataWidget
    {
        void SetVisible(bool isVisible);

        void RefreshUI();
    }
    
    public interface IDataWidget<in TData> : IDataWidget
    {
        void SetData(TData data);
    }
}
