/*
 * Outputs, as a List, every character in CharacterModule whose job type has all the flag bits of
 * job set, or null when the module is missing.
 */
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace MathfGraph
{
    class GetCharacterGroup : MissionMathNodeBase
    {
        [SerializeField]
        CharacterJobType job;
        public CharacterGroupLink outCharacterGroup;
        protected override object OnGetValue(XNode.NodePort port)
        {
            CharacterModule module = Module<CharacterModule>.Instance;
            if (module == null)
                return null;
            return module.characterList.Where(c => c.CharacterInfo.Job.JobType.HasFlag(job)).ToList();
        }
    }
}
