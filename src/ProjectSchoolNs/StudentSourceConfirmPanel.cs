/*
 * Confirmation panel for a chosen student source, showing the character, target major, race
 * tooltip block, sorted tags, daily fee, and the major and additional rewards. The confirm button
 * closes the panel through PopState. If recruitOnClose is set when the panel is destroyed,
 * OnDestroy generates the students and switches the main UI to the recruit panel on this source.
 */
using static ProjectSchoolNs.TagBuffNs.Tag;
using static FrameworkNs.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zennerix;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ProjectSchoolNs;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;

namespace ProjectSchoolNs
{
    public class StudentSourceConfirmPanel : UIPanelBase
    {
        public Image characterIcon;//选择的主角

        public StudentRaceUIBlock raceBlock;
        public Transform goodTagContainer;
        public Transform badTagContainer;
        public TextMeshProUGUI entryFeeText;

        public TargetSchoolMajorUIBlock targetMajorBlock;

        public SchoolCurrencyGroupUI majorReward;
        public SchoolCurrencyGroupUI additionalReward;

        public Button confirmButton;

        [NonSerialized]
        public bool recruitOnClose;
        string tweenData;
        StudentSourceInstance studentSource;
        public virtual void SetData(StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            characterIcon.sprite = studentSource.config.characterPost;
            targetMajorBlock.SetData(studentSource, studentSource.targetMajor);

            // raceBlock keeps the source so its tooltip can be built later.
            raceBlock.SetData(studentSource, studentSource.currentLevel.race);

            Helpers.DestroyAllChild(goodTagContainer);
            Helpers.DestroyAllChild(badTagContainer);

            // Tags are split the same way as in StudentRaceTips: visible positive tags in source
            // order, then all other tags by tag type descending, sharing one pooled list.
            using (CollectionPool.GetCollectionScope(out List<Tag> goodTagList))
            {
                foreach (var item in studentSource.allRandomTags)
                {
                    if (item == null || (!item.display)) { continue; }
                    if (!Module<TagAndBuffModule>.Instance.TryGetTag(item.tag, out var tag)) { continue; }
                    if (tag.tagType != TagType.Positive) { continue; }
                    goodTagList.Add(tag);
                }
                foreach (var item in goodTagList)
                {
                    var uiInstance = ObjectTable.GetUIDataInstance("TagBlock_" + item.tagType, UILayer.MiddleUI, goodTagContainer);
                    CharacterTagItem data = new CharacterTagItem(item);
                    uiInstance.GetComponent<CharacterTagBlock>().SetData(data);
                }
                goodTagList.Clear();
                foreach (var item in studentSource.allRandomTags)
                {
                    if (item == null || (!item.display)) { continue; }
                    if (!Module<TagAndBuffModule>.Instance.TryGetTag(item.tag, out var tag)) { continue; }
                    if (tag.tagType == TagType.Positive) { continue; }

                    goodTagList.Add(tag);
                }
                foreach (var item in goodTagList.OrderByDescending(t => t.tagType))
                {
                    var uiInstance = ObjectTable.GetUIDataInstance("TagBlock_" + item.tagType, UILayer.MiddleUI, badTagContainer);
                    CharacterTagItem data = new CharacterTagItem(item);
                    uiInstance.GetComponent<CharacterTagBlock>().SetData(data);
                }
                entryFeeText.text = $" ￥{studentSource.dailyFee}<size=14>/" + I18nMgr.GetText("UI人", "人");

                // The target major's reward is scaled by the preset's ExamRewardFactor and by the
                // game loop speed's RewardFactor before it is displayed.
                majorReward.SetData(studentSource.targetMajor.reward * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor * Module<ExamNs.GameLoopSpeedModule>.Instance.RewardFactor);
                additionalReward.SetData(studentSource.GetAddtionalReward(studentSource.targetMajor));

                // No listeners are removed here, so each SetData call adds one more PopState
                // listener.
                confirmButton.onClick.AddListener(PopState);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The Unity bool check skips the work when the main UI instance is gone, and nothing
            // happens unless recruitOnClose was set.
            if (UI_Main.Instance && recruitOnClose)
            {
                // The students are generated first. Then the UI state stack is popped, the recruit
                // panel is pushed with its first tab selected, and the student recruit panel is
                // set to this source. Last, the close callback is invoked if one is set.
                studentSource.GenerateStudents();
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.recruitPanel);
                UI_Main.Instance.recruitPanel.GetComponent<TabControl>().SelectTab(0);
                UI_Main.Instance.studentRecruitPanel.SetTab(studentSource);
                Module<CharacterModule>.Instance.StudentRecruitSubModule.onCloseStartRecruitPanel?.Invoke();
            }
        }
    }
}
