/*
 * UI panel that adds OnPush and OnPop hooks to IUIPanel.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IStateUIPanel : IUIPanel
    {
        void OnPop();

        void OnPush();
    }
}
