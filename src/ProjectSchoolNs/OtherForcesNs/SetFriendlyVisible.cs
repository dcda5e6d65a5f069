/*
 * Game event that passes a friendly school id and a visibility flag to
 * OtherForcesModule.SetFriendlyVisible.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    public class SetFriendlyVisible : GameEvent
    {
        [FriendlySchoolSelector]
        public long FriendlyId;
        public bool Visible;
        public override void Invoke()
        {
            Module<OtherForcesModule>.Instance.SetFriendlyVisible(FriendlyId, Visible);
        }
    }
}
