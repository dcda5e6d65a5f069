/*
 * Mission action that moves UI focus to a job slot in the organization inspector. When the current
 * page index is not 1, it switches the inspector to the crew page, then takes that page's tab
 * content. After a delay, it focuses either the single job slot or the button beside the
 * multi-slot list, depending on single.
 */
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class SelectJobSlot: MissionActionNode
    {
        public bool single;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (ObjectInspectorPanel.Instance.organizationInspector.GetCurrentPageIndex() != 1)
            {
                ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
            }

            var page = ObjectInspectorPanel.Instance.organizationInspector.GetCurrentPage();
            var tabPage = page.TabTitle.TabPage;
            // The lookups run 0.2 s later in scaled time against the tabPage captured now; if a
            // component or child is missing, nothing is focused.
            Singleton<TimerManager>.Instance.AddDelayCall(0.2f, TimeMode.Scale, () =>
            {
                if (single)
                {
                    var slot = tabPage.GetComponentInChildren<UI_JobSlotSingleV2>();
                    if (slot && slot.TryGetComponent<SingleJobSlotFE>(out var focus))
                    {
                        focus.TrySetFocus();
                    }
                }
                else
                {
                    var slots = tabPage.GetComponentInChildren<MutiplyJobSlotUI>();
                    if (slots && slots.transform.parent)
                    {
                        // The focus target is the sibling named Push_MutiplyJobSlotUI under the
                        // slot list's parent, not the list itself.
                        var btn = slots.transform.parent.Find("Push_MutiplyJobSlotUI");
                        if (btn != null && btn.TryGetComponent<FocusElement>(out var focus))
                        {
                            focus.TrySetFocus();
                        }
                    }
                }
            });
        }
    }
}
