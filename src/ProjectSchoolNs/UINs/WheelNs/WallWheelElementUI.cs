/*
 * Wheel entry that switches the map's wall display mode: triggering it asks the wall submodule to
 * change mode, and its name is the localized text for the current mode. While enabled it listens
 * for mode changes and swaps its icon. On focus it replays an optional tween.
 */
using FrameworkNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.WheelNs
{
    public class WallWheelElementUI : WheelElementUI
    {
        [SerializeField] private Image img;
        [SerializeField] private Sprite[] wallTypeSprite;
        [SerializeField] private TweenPlayer focusTween;
        protected override string OnInternalGetName()
        {
            // Any mode other than the three listed gives a null name.
            return Module<MapModule>.Instance.WallSubModule.CurrentType switch
            {
                WallShowType.halfHide => Framework.I18nMgr.GetText("半墙模式", null),
                WallShowType.hide => Framework.I18nMgr.GetText("隐藏墙面模式", null),
                WallShowType.full => Framework.I18nMgr.GetText("显示墙面模式", null),
                _ => null,
            };
        }
        protected override void OnInternalTrigger()
        {
            Module<MapModule>.Instance.WallSubModule.ChangeWallDisplay();
        }

        protected override void OnInternalFocus()
        {
            base.OnInternalFocus();
            if(focusTween)
            {
                TweenUtil.PlayForwardFromStart(focusTween);
            }
        }

        private void OnEnable()
        {
            Module<MapModule>.Instance.WallSubModule.OnWallDisplayModeChangeDelegate += OnWallDisplayModeChanged;
            // Applied once on enable, because changes made while the entry was disabled were not
            // received.
            OnWallDisplayModeChanged(Module<MapModule>.Instance.WallSubModule.CurrentType);
        }

        private void OnDisable()
        {
            // Unsubscribing here pairs with the subscription in OnEnable, so a disabled entry does
            // not touch its image.
            Module<MapModule>.Instance.WallSubModule.OnWallDisplayModeChangeDelegate -= OnWallDisplayModeChanged;
        }

        private void OnWallDisplayModeChanged(WallShowType currentwalldisplaymode)
        {
            int walldisplaymode = (int)currentwalldisplaymode;
            // The sprite array is indexed by the enum's integer value, so it must hold one sprite
            // per mode, in enum order.
            img.sprite = wallTypeSprite[walldisplaymode];
        }
    }
}
