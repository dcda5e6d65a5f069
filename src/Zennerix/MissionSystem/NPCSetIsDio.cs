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
            // The GUID must resolve; there is no null check before the assignment.
            var entity = FrameworkNs.Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(NPCGUID);
            entity.isDio = isDio;
        }


    }
}
