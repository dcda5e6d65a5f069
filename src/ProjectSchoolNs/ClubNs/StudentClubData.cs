/*
 * A per-student club record holding the club id and an ability whose power is a random int from 3
 * to 17, since int Random.Range excludes 18.
 */
using System;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public class StudentClubData
    {
        public long clubID;
        public ClubAbilityPlus ability;

        public StudentClubData() { }

        public StudentClubData(Student student, ClubConfig config)
        {
            clubID = config.id;
            ability = new ClubAbilityPlus();
            ability.power = UnityEngine.Random.Range(3, 18);
        }
    }
}
