/*
 * A mission branch node that activates the Close link when the current mission is closed and the
 * NotClose link otherwise.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    //analyse是否连接到了闭合分支
    public class CheckMissionBranchNode : MissionActionNode
    {
        public MissionActionLink NotClose;
        public MissionActionLink Close;
        

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (CurrentMission.IsClose)
                Activate("Close");
            else
                Activate("NotClose");
        }
    }

}
