/*
 * Brings one character into play, chosen by GUID, by input slot or by the first character meeting
 * a condition. The character is woken, marked as going out, made visible and logged into
 * attendance.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class NPCRegister : MissionActionNode
    {
        public enum TargetType
        {
            useGuid,
            inputSlot,
            useCondition
        }
        public TargetType targetType;

        [SpecifiedCharacterSelecter]
        public string NPCGUID;
        public ConditionSelecter condition;
        public bool inputCharacter;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CharacterEntity entity = null;
            switch (targetType)
            {
                case TargetType.useGuid:
                    entity = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(NPCGUID);
                    break;
                case TargetType.inputSlot:
                    entity = GetInputValue<CharacterEntity>("inputCharacter");
                    break;
                // Uses the first character in characterList that passes the condition check.
                case TargetType.useCondition:
                    foreach (var item in Module<CharacterModule>.Instance.characterList)
                    {
                        if (ResourcesLoader.conditionConfig.Check(condition, item))
                        {
                            entity = item;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            // When no character is found, none of the steps below run.
            if (entity != null)
            {
                entity.WakeUp(false);
                entity.IsGoOut = true;
                entity.SetVisable(true);
                // Attendance is logged only after the character has been woken and made visible.
                Module<CharacterModule>.Instance.AttendanceLogin(entity);
            }
        }
    }


}
