/*
 * Adds one button to an organization's inspector that opens the dispatch panel.
 */
using ProjectSchoolNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

// ReSharper disable once CheckNamespace
namespace Zennerix.OrganizationSystem;

class DispatchWidget : ProjectSchoolNs.OrganizationalNs.OrganizationWidget
{
    public override void GetInspectorWidgetProviders(System.Collections.Generic.List<IInspectorWidgetProvider> inspectorWidgetProviders)
    {
        base.GetInspectorWidgetProviders(inspectorWidgetProviders);
        // The factory builds a new button each time the inspector requests widgets, and the 0 is
        // passed to the provider together with it.
        inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                var open = CommonButton.NewButton(new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("打开派遣地图", null)), null);
                open.button.onClick.AddListener(OpenDispatchPanel);
                return open.gameObject;
            }, 0
        ));
    }

    /// <summary>
    /// All UI states are popped before the dispatch panel is pushed, so it opens on its own and not
    /// above the inspector.
    /// </summary>
    private static void OpenDispatchPanel()
    {
        UI_Main.Instance.PopAllStates();
        UI_Main.Instance.PushState(UI_Main.Instance.dispatchPanel);
    }
}
