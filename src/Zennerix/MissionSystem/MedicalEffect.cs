/*
 * Runs one of two effect lists on a character, depending on whether medical treatment in the
 * character's current room succeeds. The search looks in the room's facility organisation for its
 * regulator or single job slot. A staff failure on medical ability makes the result a failure only
 * when that slot needs ability. With no room, facility, organisation or matching slot, the success
 * effects run.
 */
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class MedicalEffect : CharacterEventEffect
    {
        public CharacterEventEffect[] succeedEffects;
        public CharacterEventEffect[] failEffects;

        public override void Invoke(CharacterEntity character)
        {
            var facility = FrameworkNs.Module<MapModule>.Instance.GetRoom(character.GridPositionInt3)?.facility;
            Organization organization = facility?.organization;
            bool result = true;
            if (organization)
            {
                var JobSlot=System.Linq.Enumerable.FirstOrDefault(organization.JobSlotDict.Values, j => j.isRegulatorOrSingle);

                if (JobSlot!=null)
                    if (JobSlot.needAbility)
                    {
                        result = !JobSlot.StaffFailDueToLowAbility(StaffAbilityType.MedicalAbility);
                    }
                
            }

            var effect = result ? succeedEffects : failEffects;
            if (effect!=null)
            {
                foreach (var e in effect)
                {
                    // Null entries in the chosen list are skipped.
                    e?.Invoke(character);
                }
            }
        }
    }
}
