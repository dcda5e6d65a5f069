using UnityEngine;
using CharacterBehaviour;
using Sirenix.OdinInspector;
using BehaviourNs;
using FrameworkNs;
using Zennerix.Cutscene;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Facility;
namespace ProjectSchoolNs
{
    /// <summary>
    /// A node that can be put back to its starting state by Initialize, so that it can be reused.
    /// </summary>
    public abstract class PoolResetNode : ExecutableNode
    {
        public abstract void Initialize();
    }
}
