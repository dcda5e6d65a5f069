/*
 * Applies an animator's root motion to a bone root by hand, in edit mode as well as play mode.
 * When ClearXZOffset is set, it instead pins that root to the world origin.
 */
using Zennerix;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ProjectSchoolNs
{
    [ExecuteInEditMode]
    public class CatAnimationRecord : SerializedMonoBehaviour
    {
        public Animator animator;
        public PlayableDirector director;
        public SkinnedMeshRenderer curRenderer;
        public CharacterAnimationConfig config;
        public Transform BoneRoot;
        public TimelineAsset timeline;
        public Dictionary<int, (int index, Transform trans)> IndexList;
        public List<int> ignoreList;

        public bool ClearXZOffset = false;

        /// <summary>
        /// Defining this callback makes Unity leave root motion to the script, so each frame's
        /// deltaPosition is added to the bone root here.
        /// </summary>
        private void OnAnimatorMove()
        {
            if (animator)
            {
                if (ClearXZOffset)
                {
                    BoneRoot.transform.position = Vector3.zero;
                }
                else
                {
                    BoneRoot.transform.position += animator.deltaPosition;
                }
            }
        }
        /// <summary>
        /// Pins the root again after animation has run, so it stays at the origin; Vector3.zero
        /// clears Y as well.
        /// </summary>
        void LateUpdate()
        {
            if (ClearXZOffset)
            {
                BoneRoot.transform.position = Vector3.zero;
            }
        }
    }
}
