/*
 * A member slot that shows the tool matching its job. SetData stores the job, hides the previous
 * tool animation and activates the toolsRoot child named by the job's nameI18n value.
 */
using System;
using ProjectSchoolNs.GameItemNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using TriLibCore.General;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    public class MemberSlot : MonoBehaviour
    {
        [SerializeField] private Transform toolsRoot;

        [NonSerialized]
        public MemberSlotAnimation SlotAnimation;

        public MemberJobDefinition JobDefinition { get; private set; }

        public void SetData(MemberJobDefinition jobDefinition)
        {
            JobDefinition = jobDefinition;

            if (SlotAnimation != null)
            {
                SlotAnimation.gameObject.SetActive(false);
            }

            // If no child matches, the field keeps the old, now hidden, animation. If a child
            // matches but lacks the component, the field becomes null.
            var tool = toolsRoot.Find(jobDefinition.nameI18n.Value);
            if (tool && tool.TryGetComponent(out SlotAnimation))
            {
                SlotAnimation.gameObject.SetActive(true);
            }
        }
    }
}
