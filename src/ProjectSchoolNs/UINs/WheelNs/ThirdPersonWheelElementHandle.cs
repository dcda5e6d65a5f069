/*
 * Custom wheel action that is always displayed, carries no red-point key and a localized label,
 * and calls EnterMode on the ThirdPersonMode module when triggered.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.WheelNs
{
    [System.Serializable]
    public class ThirdPersonWheelElementHandle : ICustomWheelElementHandle
    {
        public bool CanDisplay => true;
        public string Name => Framework.I18nMgr.GetText("校长模式");
        public string RedPointFullName => null;
        public void Do()
        {
            FrameworkNs.Module<ProjectSchoolNs.ThirdPersonMode>.Instance.EnterMode();
        }
    }
}
