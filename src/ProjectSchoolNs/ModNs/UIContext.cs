/*
 * Lets mods show a tip by passing the message to the UIManager singleton.
 */
using System;
using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.UINs;
using Type = System.Type;

namespace ProjectSchoolNs.ModNs

{
    public class UIContext : M_IUIContext
    {
        public void ShowTips(string message)
        {
            Singleton<UIManager>.Instance.ShowTips(message);
        }

        public void ShowMessageBox(M_MessageBoxConfig messageBoxConfig)
        {
        }
    }
}
