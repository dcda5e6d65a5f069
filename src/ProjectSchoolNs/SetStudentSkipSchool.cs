using Zennerix.CharacterSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using FrameworkNs;
using Zennerix.MissionSystem;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Sends the character to the hiding spot named by Place.
    /// </summary>
    public class SetStudentSkipSchool : CharacterEventEffect
    {
        public string Place;
        public override void Invoke(CharacterEntity character)
        {
            Module<SkipSchoolModule>.Instance.AddSkipSchoolStudent(character, Place);
        }
    }

    /// <summary>
    /// Clears every student hiding at the named spot and passes them to the owning mission.
    /// </summary>
    public class ClearSkipSchoolPoint : GameEvent,I_MissionElement
    {
        public string place;
        public MissionGrph mission { get; set; }

        public override void Invoke()
        {
            Module<SkipSchoolModule>.Instance.RemoveSkipSchoolStudent(place,mission);
        }
    }
}
