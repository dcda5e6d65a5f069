/*
 * Base card for one recruitable character. RefreshUI fills the condition block, and every frame
 * Update checks the condition again. The recruit button is enabled only when the condition passes
 * and CheckCanRecruit agrees. Subclasses decide what recruit and delete clicks do.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public abstract class RecruitCard : DataUIWidgetBase<RecruitableUIInfo>
    {
        [SerializeField]
        protected Button recruitBtn;
        [SerializeField]
        Button deleteBtn;
        [SerializeField]
        RecruitConditionBlock conditionBlock;
        /// <summary>
        /// Both buttons are optional; a missing one simply gets no listener.
        /// </summary>
        private void Awake()
        {
            if (recruitBtn)
            {
                recruitBtn.onClick.AddListener(RecruitCharacter);
            }
            if (deleteBtn)
            {
                deleteBtn.onClick.AddListener(OnClickDelete);
            }
        }
        protected override void RefreshUI(RecruitableUIInfo data)
        {
            if (data == null) { return; }
            RecruitCondition condition = data.RecruitableCharacter.Character.condition;
            conditionBlock.SetData(condition);
            // The block is hidden when the character has no recruit condition.
            conditionBlock.gameObject.SetActive(condition != null);
        }
        private void Update()
        {
            if (GenericData == null || GenericData.IsEmpty)
            {
                return;
            }
            var condition = GenericData.RecruitableCharacter.Character.condition;
            bool pass = true;
            // With no condition, pass stays true, so only CheckCanRecruit decides the button
            // state.
            if (condition != null)
            {
                pass = condition.Check();
                conditionBlock.SetState(pass);
            }
            if (recruitBtn)
            {
                recruitBtn.interactable = pass && CheckCanRecruit();
            }
        }

        protected abstract void OnClickDelete();
        protected abstract void RecruitCharacter();
        /// <summary>
        /// By default recruiting needs the school to afford the character's price; overriding this
        /// changes when the recruit button is interactable.
        /// </summary>
        protected virtual bool CheckCanRecruit() => Module<SchoolModule>.Instance.CanConsume(GenericData.RecruitableCharacter.price);
    }
}
