/*
 * When a scene icon key is selected, creates a single icon from that element on the character,
 * with the chosen audio event, passing duration, which defaults to one.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.MissionSystem
{
    public class ShowOnceSceneicon : CharacterEventEffect
    {
        [SceneIconElementSelecter]
        public System.Guid balloonKey;

        public float duration=1f;

        [FMODUnity.EventRef]
        public string balloonAudio;

        public override void Invoke(CharacterEntity character)
        {
            if (balloonKey != System.Guid.Empty)
                SceneIconElementGroup.CreateSingleIcon(balloonKey,character,balloonAudio,default,duration);
        }

        
    }
}
