/*
 * Other-forces asset holding a buff selector and two behaviour groups, one for skipping school and
 * one for returning, shown through SkipSchoolPointInspector.
 */
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [CreateAssetMenu(fileName = "SkipSchool_Point", menuName = "DataTable/GamePlay/OtherForces/SkipSchool_Point")]
    public class SkipSchoolPoint : OtherForces
    {
        public Zennerix.CharacterSystem.BuffSelecter buff;
        public CharacterBehaviour.CharacterBehaviourGroupV2 SkipSchoolBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 BackSkipSchoolBehaviour;
        public override string InspectorUIName => "SkipSchoolPointInspector";
    }
}
