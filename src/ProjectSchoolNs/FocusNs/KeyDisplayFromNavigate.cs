/*
 * Shows a single NavigateAB through two fixed elements, one for its negative action and one for
 * its positive action, instead of pooled ones. OnRefreshDisplay hides both elements, picks the
 * first NavigateAB among the binds and subscribes to its navigate state changes so they trigger a
 * new refresh. It then fills both elements and adds the game objects of the usable sides to
 * privateKeyDisplayElements.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.FocusNs
{
    public class KeyDisplayFromNavigate : KeyDisplayFromActionBinds
    {
        [SerializeField] private KeyDisplayElement negativeElement;
        [SerializeField] private KeyDisplayElement positiveElement;

        private NavigateAB navigateAB;
        
        protected override void OnRefreshDisplay()
        {
            if (navigateAB != null)
            {
                // Unsubscribing first keeps handlers from stacking, because each refresh
                // subscribes again below.
                navigateAB.OnNavigateStateChanged -= RefreshDisplay;
            }

            negativeElement.gameObject.SetActive(false);
            positiveElement.gameObject.SetActive(false);

            if (actionBinds == null)
            {
                return;
            }

            InputDeviceMask inputDeviceMask = FocusManager.Instance.InputDeviceType.ToMask();

            if (useCustomDeviceMask && (inputDeviceMask & showInDeviceMask) == 0)
            {
                return;
            }

            if (useCustomActionDisplayType && actionDisplayType == DisplayType.Hide)
            {
                return;
            }

            navigateAB = null;
            foreach (var actionBind in actionBinds)
            {
                if (!ignoreDescriptionHide && actionBind.ActionDescriptionInfo is { DisplayType: DisplayType.Hide })
                {
                    continue;
                }

                if (actionBind is NavigateAB navAB)
                {
                    navigateAB = navAB;
                    // Only the first NavigateAB that passes the Hide check is used; later ones are
                    // ignored.
                    break;
                }
            }

            if (navigateAB == null)
            {
                return;
            }

            navigateAB.OnNavigateStateChanged += RefreshDisplay;

            // Without a custom display type this stays Hide, which is not OnlyKey, so both
            // descriptions are shown.
            DisplayType finalDisplayType = DisplayType.Hide;
            if (useCustomActionDisplayType)
            {
                finalDisplayType = actionDisplayType;
            }

            string negativeContent = finalDisplayType == DisplayType.OnlyKey ? null : navigateAB.NegativeActionDescriptionInfo?.Desc;
            string positiveContent = finalDisplayType == DisplayType.OnlyKey ? null : navigateAB.PositiveActionDescriptionInfo?.Desc;
            negativeElement.SetInputAction(navigateAB, navigateAB.NegativeAction, negativeContent);
            positiveElement.SetInputAction(navigateAB, navigateAB.PositiveAction, positiveContent);
            // Both elements get data, but only the sides whose CanUse flag is true are listed.
            // Both elements were deactivated at the start of the refresh.
            if (navigateAB.CanUseNegative)
            {
                privateKeyDisplayElements.Add(negativeElement.gameObject);
            }

            if (navigateAB.CanUsePositive)
            {
                privateKeyDisplayElements.Add(positiveElement.gameObject);
            }
        }
    }
}
