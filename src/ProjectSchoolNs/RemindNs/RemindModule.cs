/*
 * Moves a reminder UI object under the reminder panel's DarkRoom transform. It does nothing if the
 * panel instance or the reminder is missing.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;
namespace ProjectSchoolNs.RemindNs
{
    public class RemindModule : Module<RemindModule>
    {
        public void AddReminder(ReminderUIBase reminder)
        {
            if (ReminderUIPanel.Instance == null)
            {
                return;
            }
            if (reminder == null)
            {
                return;
            }
            var darkroom = ReminderUIPanel.Instance.DarkRoom;
            // Passing false keeps the reminder's local position, rotation and scale instead of its
            // world placement.
            reminder.transform.SetParent(darkroom, false);
        }
    }

}
