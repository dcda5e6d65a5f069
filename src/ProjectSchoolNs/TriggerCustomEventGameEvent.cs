/*
 * Game event that, when invoked, raises GameControlModule's custom event with its serialized
 * eventName.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public class TriggerCustomEventGameEvent : GameEvent
    {
        [SerializeField] private string eventName;

        public override void Invoke()
        {
            FrameworkNs.Module<GameControlModule>.Instance.TriggerCustomEvent(eventName);
        }
    }
}
