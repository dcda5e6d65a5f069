/*
 * Maps each ClubType value to a new club object, and can fill a caller's collection with one club
 * for every enum value that has a case; one shared instance is reached through the Singleton base.
 */
using FrameworkNs;
using ProjectSchoolNs.ClubNs.BasketballNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.ClubNs.MusicClubNs;
using System.Collections.Generic;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubFactroy : Singleton<ClubFactroy>, IFactory<ClubType, ClubBase>
    {
        public ClubBase CreateProduct(ClubType type)
        {
            switch (type)
            {
                case ClubType.Basketball:
                    return new BasketballClub();
                case ClubType.Music:
                    return new MusicClub();
                case ClubType.Custom:
                    return new CustomClub();
                default:
                    // Any ClubType without a case gives null, and CreateAll depends on that null
                    // to skip the value.
                    return default;
            }
        }

        public void CreateAll(ICollection<ClubBase> clubs)
        {
            // Every declared ClubType is tried, so adding an enum value produces a club only once
            // a case for it exists above.
            var clubTypes = typeof(ClubType).GetEnumValues();
            foreach (ClubType clubType in clubTypes)
            {
                var club = CreateProduct(clubType);
                if (club != null)
                    clubs.Add(club);
            }
        }
    }
}
