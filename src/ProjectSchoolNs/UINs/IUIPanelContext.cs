/*
 * Panel contexts give a path and a UILayer and register or unregister open and close callbacks,
 * each returning the context so calls can chain; the contravariant generic form adds open and
 * close hooks that take the typed panel.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IUIPanelContext<in TUIPanel> : IUIPanelContext where TUIPanel : class, IUIPanel
    {
        void OnOpen(TUIPanel uiPanel);

        void OnClose(TUIPanel uiPanel);
    }
    
    public interface IUIPanelContext
    {
        string PanelPath { get; }
        
        UILayer Layer { get; }

        IUIPanelContext RegisterOnOpenCallback(UIPanelDelegate<IUIPanel> callback);

        IUIPanelContext UnregisterOnOpenCallback(UIPanelDelegate<IUIPanel> callback);

        IUIPanelContext RegisterOnCloseCallback(UIPanelDelegate<IUIPanel> callback);

        IUIPanelContext UnregisterOnCloseCallback(UIPanelDelegate<IUIPanel> callback);
    }
}
