/*
 * Raises the named custom event on the game control module; the character passed in is not used.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class TriggerCustomEventBehaviour : CharacterEventEffect
    {
        public string eventName;
        public override void Invoke(CharacterEntity character)
        {
            FrameworkNs.Module<GameControlModule>.Instance.TriggerCustomEvent(eventName);
        }
    }
}
