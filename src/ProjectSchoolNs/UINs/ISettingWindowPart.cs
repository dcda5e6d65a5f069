/*
 * A part of a SettingWindow that InitWindow binds; hooks handle apply, refresh, switching, revert
 * and reset, and two flags drive the reset button.
 */
namespace ProjectSchoolNs.UINs
{
    public interface ISettingWindowPart
    {
        public bool NeedResetBtn { get; }
        public bool CanReset { get; }

        public void InitWindow(SettingWindow settingWindow);

        public bool BigBack();

        public void OnApply();

        public void OnRefreshUI();

        public void OnSwitchPart();

        public void OnRevert();

        public void Reset();
    }
}
