/*
 * Custom wheel action that is always displayed, has a localized label and no red-point key, and
 * enters the scenery mode widget when triggered.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.WheelNs
{
    [System.Serializable]
    public class SceneryWheelElementHandle : ICustomWheelElementHandle
    {
        public bool CanDisplay => true;
        public string Name => Framework.I18nMgr.GetText("风景模式");
        public string RedPointFullName => null;

        public void Do()
        {
            UI_Main.Instance.SceneryModeWidget.Enter();
        }
    }
}
