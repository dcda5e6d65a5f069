/*
 * Reminder button that is interactable only while the reminder panel exists and this button is a
 * direct child of the panel's Root.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/ReminderFE")]
    public class ReminderFE : ButtonFE
    {
        public override bool IsInteractable()
        {
            if (ReminderUIPanel.Instance == null) return false;
            if (transform.parent != ReminderUIPanel.Instance.Root) return false;
            return base.IsInteractable();
        }
    }
}
