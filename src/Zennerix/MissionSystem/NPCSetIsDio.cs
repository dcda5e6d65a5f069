/*
 * Sets the isDio flag on the specified character found by its GUID.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class NPCSetIsDio : MissionActionNode
    {
        [SpecifiedCharacterSelecter]
        public string NPCGUID;
        public bool isDio;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // If the GUID does not resolve to an entity, the assignment is skipped.
            var entity = FrameworkNs.Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(NPCGUID);
            if (entity == null) return;
            entity.isDio = isDio;
        }


    }
}
