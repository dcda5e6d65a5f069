/*
 * Club match panel: SetData takes a court and an opposing school, and OnMatchFinish carries no
 * arguments.
 */
using System;
using ProjectSchoolNs.ClubNs;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public interface IClubMatchPanel
    {
        public event Action OnMatchFinish;

        public void SetData(IClubMatchCourt court, ClubMatchSchool enemy);
    }
}
