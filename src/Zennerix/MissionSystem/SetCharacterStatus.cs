/*
 * Sets a character's special status to a copy of the configured one, or clears the status when
 * none is set.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using Sirenix.Serialization;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class SetCharacterStatus :  CharacterEventEffect
    {

        [I18nText(true)]
        public CharacterBehaviour.CharacterStatus status;

        


        public override void Invoke(CharacterEntity character)
        {
            if (status==null)
            {
                character.SetSpecialStatus(null);
                return;
            }
            // Each character gets its own copy made by Odin's serializer, so changes on one
            // character do not reach the configured status.
            var stateSA = (CharacterBehaviour.CharacterStatus)SerializationUtility.CreateCopy(status);
            character.SetSpecialStatus(stateSA);

        }

        

        

    }
}
