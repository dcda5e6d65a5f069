/// <summary>
/// NodeContainer.subNodeContainer 的下标：节点自身内容区、横向排列子节点的滚动区（NodeContainer 中的第 2 个）
/// </summary>
public enum UI_NodeSubNodeType
{
    Content = 0,
    Child_HorizontalScroll = 2,
}
