/*
 * Unity asset that pairs a family-circumstance type with the random student tags listed for it.
 */
using FrameworkNs;
using Sirenix.OdinInspector;
using UnityEngine;
using Zennerix.CharacterSystem;
using Sirenix.Serialization;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName = "FamilyDetailConfig", menuName = "DataTable/Character/FamilyDetailConfig")]
    public class FamilyDetailConfig : ScriptableObject
    {
        public FamilyCircumstancesType type;
        public StudentRandomTag[] tags;
    }
}
