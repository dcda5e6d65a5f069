/*
 * Custom wheel action whose label follows the map's current wall display type, with one localized
 * text each for halfHide, hide and full, and null for any other value. Name is read from the wall
 * submodule on every access, so it tracks changes made by Do or elsewhere. Triggering asks that
 * submodule to change the wall display.
 */
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.WheelNs
{
    [System.Serializable]
    public class WallWheelElementHandle : ICustomWheelElementHandle
    {
        public bool CanDisplay => true;

        public string Name
        {
            get
            {
                var wallShowType = Module<MapModule>.Instance.WallSubModule.CurrentType;
                switch (wallShowType)
                {
                    case WallShowType.halfHide:
                        return Framework.I18nMgr.GetText("半墙模式");
                    case WallShowType.hide:
                        return Framework.I18nMgr.GetText("隐藏墙面模式");
                    case WallShowType.full:
                        return Framework.I18nMgr.GetText("显示墙面模式");
                }

                return null;
            }
        }

        public string RedPointFullName => null;
        public void Do()
        {
            Module<MapModule>.Instance.WallSubModule.ChangeWallDisplay();
        }
    }    
}
