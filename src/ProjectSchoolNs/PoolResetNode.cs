/*
 * Abstract executable node whose subclasses must supply their own Initialize method.
 */
using UnityEngine;
using CharacterBehaviour;
using Sirenix.OdinInspector;
using BehaviourNs;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
namespace ProjectSchoolNs
{
    public abstract class PoolResetNode : ExecutableNode
    {
        public abstract void Initialize();
    }
}
