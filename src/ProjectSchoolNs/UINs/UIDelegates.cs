/*
 * Delegates for panel callbacks, limited to IUIPanel classes and contravariant in the panel type,
 * and for long-press events.
 */
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public delegate void UIPanelDelegate<in TUIPanel>(TUIPanel uiPanel) where TUIPanel : class, IUIPanel;

    public delegate void LongPressEventDelegate(LongPressEventData longPressEventData);
}
