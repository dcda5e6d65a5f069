/*
 * Places the music mini-game in a scene. It holds the event circle, the team and audio anchor
 * transforms, the judgment cutscene and the member slot preset. It also keeps the two audio
 * players the game creates at start, which are disposed and reset when the game ends or the
 * component is destroyed.
 */
using System;
using UnityEngine;
using EventCircle;
using FrameworkNs.UINs;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    /// <summary>
    /// 音乐社专用场景配置
    /// </summary>
    public class MusicGameSceneConfig : MonoBehaviour
    {
        [SerializeField] public EventCircleInstanceV2 ec;
        [SerializeField] public Transform aPovit;
        [SerializeField] public Transform bPovit;
        [SerializeField] public Transform audioAPovit;
        [SerializeField] public Transform audioBPovit;
        [SerializeField] public CutSceneV2 jugementEC;

        /// <summary>
        /// Not serialized, because the game assigns these at start.
        /// </summary>
        [NonSerialized]
        public ClubAudioEventPlayer AudioA;

        [NonSerialized]
        public ClubAudioEventPlayer AudioB;

        public SimpleElementContainerPreset<MemberSlot> MemberSlotsPreset;

        private void OnDestroy()
        {
            AudioA.Dispose();
            AudioB.Dispose();
            AudioA = default;
            AudioB = default;
        }
    }
}
