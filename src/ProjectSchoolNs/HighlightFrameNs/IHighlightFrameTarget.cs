namespace ProjectSchoolNs.HighlightFrameNs
{
    /// <summary>
    /// 标记一个组件可以被高亮框框住（引导时按别名找到它的物体，再取这个组件）
    /// </summary>
    public interface IHighlightFrameTarget
    {
    }
}
