/*
 * Adds a behaviour group to one character chosen by GUID, by input slot or by the first character
 * that meets a condition. Before the group is added, the configured memory links and, optionally,
 * a target position and yaw from point data are collected into one array.
 */
using CharacterBehaviour;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using static ProjectSchoolNs.CutsceneAndMissionPoint;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class NPCAddBehaviourNode : MissionActionNode
    {
        /// <summary>
        /// Picks how OnAction finds the target character.
        /// </summary>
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

        /// <summary>
        /// Both values are passed unchanged to AddBehaviourGroup.
        /// </summary>
        public float staticDeadLine = -1;
        public float setPriority = -1;

        public CharacterBehaviourGroupV2 behaviour;
        public MemoryLink[] memoryLink;

        public bool usepointData;
        public Point pointData;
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
                // Walks characterList in order and stops at the first character for which the
                // condition check passes. Later matches are not touched.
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


            // When no character is found, nothing is added.
            if (entity != null)
            {
                var temp = new List<MemoryLink>();
                // Point data entries go in first, the position under "TargetPosition" and the
                // rotation's Y Euler angle under "EndRotationY", followed by the node's own memory
                // links.
                if (usepointData)
                {
                    // A connected "pointData" input overwrites the serialized pointData field.
                    pointData = GetInputValue("pointData", pointData);
                    temp.Add(new MemoryLink(pointData.pos.position, "TargetPosition"));
                    temp.Add(new MemoryLink(pointData.pos.rotation.eulerAngles.y, "EndRotationY"));
                }
                if (memoryLink != null)
                {
                    foreach (var item in memoryLink)
                    {
                        temp.Add(item);
                    }
                }
                entity.AddBehaviourGroup(behaviour, temp.ToArray(), staticDeadLine, setPriority);
            }

        }
    }
}
