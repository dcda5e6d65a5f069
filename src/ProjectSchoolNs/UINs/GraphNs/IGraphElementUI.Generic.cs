/*
 * Typed version of the node widget contract; the untyped SetData casts and forwards, throwing
 * InvalidCastException when the element is not a T.
 */
namespace ProjectSchoolNs.UINs.GraphNs
{
    /// <summary>
    /// 表示节点元素
    /// </summary>
    public interface IGraphElementUI<T> : IGraphElementUI where T : IGraphElement
    {
        void SetData(T graphElement);

        void IGraphElementUI.SetData(IGraphElement graphElement)
        {
            this.SetData((T)graphElement);
        }
    }
}
