/*
 * Starts the graduation photo scene and waits for it to finish. OnAction first subscribes the
 * student sub-module's graduation-photo-end notification to the current mission's close event. It
 * then opens the scene with PlayFinish as the completion callback, and PlayFinish continues the
 * graph through the OnPlayFinish link.
 */
using UnityEngine;
using UnityEngine.Events;
using CharacterBehaviour;
using ProjectSchoolNs.CharacterNs;
using Cinemachine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using XNode;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.SchoolNs;
using LitJson;
using FrameworkNs;
using Newtonsoft.Json;
using ProjectSchoolNs.AlbumNs;
using ProjectSchoolNs.MissionNs;

namespace Zennerix.MissionSystem
{
    //播放毕业照执行图的片段
    public class GraduationPhotoNode : MissionActionNode
    {
        //毕业照的结束信号
        public MissionActionLink OnPlayFinish;
        private GameObject currentGO; //当前的游戏物体

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            //直接Open
            CurrentMission.OnMissionClose += Module<CharacterModule>.Instance.StudentSubModule
                .NotifyGraduationPhotoEnd;
            Module<AlbumModule>.Instance.OpenGraduationPhotoScene(PlayFinish);
        }

        private void PlayFinish()
        {
            TryActionConnectNode(nameof(OnPlayFinish));
        }
    }
}
