/*
 * Per-tool animation settings for a member slot: a default animation, weighted alternatives, and
 * items held on character bones.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.GameItemNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    public class MemberSlotAnimation : MonoBehaviour
    {
        public PlayCharacterAnimation Animation;
        public List<AnimationRandomData> animations;
        public List<HoldItem> HoldItems;

        [Serializable]
        public class AnimationRandomData
        {
            /// <summary>
            /// The weight of this alternative relative to the others in the list.
            /// </summary>
            public float probility;
            public PlayCharacterAnimation animation;
        }

        public int GetRandomAnimation()
        {
            float[] probilitys = new float[animations.Count];
            for (int i = 0; i < animations.Count; i++)
            {
                probilitys[i] = animations[i].probility;
            }

            // The result is whatever ProbabilityTool.GetCurOne picks from the weights, copied in
            // list order. An empty list passes an empty array.
            return ProbabilityTool.GetCurOne(probilitys);
        }

        [Serializable]
        public class HoldItem
        {
            [ItemSelector]
            public long HoldItemId;
            public int HoldStyleID = -1;
            public CharacterBonePart Part;
        }
    }
}
