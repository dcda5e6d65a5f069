/*
 * Gives list-view group header cells a button focus element. After the base button trigger runs,
 * it flips IsFolded on the IListViewGroupCell found on the same GameObject, so successive presses
 * alternate between folded and unfolded.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/ListViewGroupCellFE")]
    [FocusProxyTarget(typeof(IListViewGroupCell))]
    public class ListViewGroupCellFE : ButtonFE
    {
        protected override void OnInternalTrigger(ButtonEventArgs eventArgs)
        {
            base.OnInternalTrigger(eventArgs);

            var pointerEventData = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                clickCount = eventArgs.ClickCount,
            };
            
            // Without such a component, a press only runs the base button behaviour.
            if (TryGetComponent(out IListViewGroupCell listViewGroupCell))
            {
                listViewGroupCell.IsFolded = !listViewGroupCell.IsFolded;
            }
        }
    }
}
