/*
 * Custom wheel action that is always shown, has no red point and a localized label, and pauses the
 * game through GameControlModule when triggered.
 */
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.WheelNs
{
    [System.Serializable]
    public class SettingWheelElementHandle : ICustomWheelElementHandle
    {
        public bool CanDisplay => true;
        public string Name => Framework.I18nMgr.GetText("设置");
        public string RedPointFullName => null;
        public void Do()
        {
            Module<GameControlModule>.Instance.PauseGame();
        }
    }
}
