/*
 * Opens a MonoBehaviour panel from its typed context and returns it, closes or destroys a given
 * panel, and pops one panel or all of them.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IUIPanelManager
    {
        TUIPanel OpenPanel<TUIPanel>(UIPanelContext<TUIPanel> uiPanelContext) where TUIPanel : UnityEngine.MonoBehaviour, IUIPanel;

        void ClosePanel<T>(T uiPanel) where T : UnityEngine.MonoBehaviour, IUIPanel;

        void DestroyPanel<T>(T uiPanel) where T : UnityEngine.MonoBehaviour, IUIPanel;

        void PopPanel();
        
        void PopAllPanel();
    }
}
