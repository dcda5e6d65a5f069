/*
 * A game event that, when invoked, copies its serialized enable flag onto the event circle
 * module's WorriedCanHappen setting.
 */
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.EventCircleNs;
using FrameworkNs;

namespace ProjectSchoolNs
{
    public class SetWorriedEnable : GameEvent
    {
        public bool enable;

        public override void Invoke()
        {
            Module<EventCircleModule>.Instance.WorriedCanHappen = enable;
        }
    }
}
