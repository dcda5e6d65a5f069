using UnityEngine;
using XNode;

using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Utilities;

namespace CharacterBehaviour
{
}
