/*
 * Panel contract: a context set through SetContext, a settable manager, and hooks for open, close
 * and destroy.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IUIPanel
    {
        IUIPanelContext Context { get; }

        IUIPanelManager UIPanelManager { get; set; }

        void SetContext(IUIPanelContext uiPanelContext);

        void OnOpen();

        void OnClose();

        void OnDestroyPanel();
    }
}
