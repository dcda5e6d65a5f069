/*
 * Met once a character property type has left CharacterModule's locked set. It rechecks on every
 * property-unlock notification and has no mission text.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using System;
using XNode;

namespace Zennerix.MissionSystem
{
    public class MissionCondition_CharacterPropertyTypeUnlock : ConditionNode
    {
        public CharacterCustomPropertyType PropertyType;

        protected override string OnGetMissionText()
        {
            return string.Empty;
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<CharacterModule>.Instance.OnCharacterPropertyUnlock += CheckCondition;
            CheckCondition();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            // Binary value: 1 when PropertyType is not in LockPropertyType, and 0 while it is
            // still locked.
            CurrentValue = Module<CharacterModule>.Instance.LockPropertyType.Contains(PropertyType) ? 0 : 1;
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<CharacterModule>.Instance.OnCharacterPropertyUnlock -= CheckCondition;
        }
    }
}
