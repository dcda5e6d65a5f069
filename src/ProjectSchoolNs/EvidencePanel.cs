/*
 * Lets the player pick characters for a security problem's evidence task and start it, or abort
 * one that is already running. SetData copies the problem's current members into a local list,
 * which the multi-slot shows and edits through callbacks. The problem itself only receives that
 * list when Evidence hands it to StartEvidence.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class EvidencePanel : UIPanelBase
    {
        public UI_CharacterSlot_Mutiply slot;
        public SecurityProblems securityProblems;
        public Button EvidenceBtn;
        public Button AbortBtn;
        public List<CharacterEntity> member;

        /// <summary>
        /// Each call sets the click listeners once. The Evidence button starts disabled until Refresh
        /// sees at least one member.
        /// </summary>
        public void SetData(SecurityProblems securityProblems)
        {
            EvidenceBtn.interactable = false;
            EvidenceBtn.onClick.RemoveListener(Evidence);
            EvidenceBtn.onClick.AddListener(Evidence);
            AbortBtn.onClick.RemoveListener(Abort);
            AbortBtn.onClick.AddListener(Abort);
            this.securityProblems = securityProblems;
            // While evidence is running only Abort is shown; otherwise only Evidence is shown.
            AbortBtn.gameObject.SetActive(this.securityProblems.state == SecurityProblems.State.evidencing);
            EvidenceBtn.gameObject.SetActive(this.securityProblems.state != SecurityProblems.State.evidencing);
            slot.offerCondition = this.securityProblems.EvidencerCondition;

            member = new List<CharacterEntity>();

            foreach (var e in this.securityProblems.EvidenceMember.value)
            {
                member.Add(e);
            }

            if (securityProblems.state == SecurityProblems.State.evidencing)
            {
                // The slot gets the getter, both callbacks and the problem's member cap; the last
                // argument is false while evidencing and true otherwise.
                slot.SetData(GetMember, OnAdd, OnRemve,
                    this.securityProblems.MaxEvidencerCount, false);
            }
            else
            {
                slot.SetData(GetMember, OnAdd, OnRemve,
                    this.securityProblems.MaxEvidencerCount, true);
            }

            Refresh();
        }

        void OnAdd(CharacterEntity obj)
        {
            member.Add(obj);
            Refresh();
        }

        void Refresh()
        {
            EvidenceBtn.interactable = member.Count > 0;
        }

        void OnRemve(CharacterEntity obj)
        {
            member.Remove(obj);
            Refresh();
        }

        /// <summary>
        /// Returns the panel's own list, so the slot sees OnAdd and OnRemve changes at once.
        /// </summary>
        List<CharacterEntity> GetMember()
        {
            return member;
        }

        void Evidence()
        {
            // Hands this panel's list object to the problem and closes the panel.
            securityProblems.StartEvidence(member);
            ClosePanel();
        }

        void Abort()
        {
            securityProblems.AbortEvidence();
            ClosePanel();
        }
    }
}
