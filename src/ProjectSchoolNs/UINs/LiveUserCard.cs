/*
 * Shows one student in the live session as a card with name, icon, four secondary stats, target
 * major, major progress and exam rank; each stat is coloured by how it compares with the target
 * major's requirement scaled by grade level. SetData moves the card's handler on the student's
 * OnSecondPropertyChanged event from the old character to the new one and then fills the card.
 * RefreshData redraws the stat parts each time that event fires, and OnDestroy removes the
 * handler. Clicking the card selects the character on the map and calls Focus on it.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MajorNs;
using FrameworkNs;
using Helpers2;
using ProjectSchoolNs.WorldNs;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

namespace ProjectSchoolNs.UINs {
    public class LiveUserCard : CharacterCardV2 {
        public TextMeshProUGUI CharacterName;
        public TextMeshProUGUI targetMajor;
        public TextMeshProUGUI science;
        public TextMeshProUGUI culture;
        public TextMeshProUGUI arts;
        public TextMeshProUGUI sports;
        public TextMeshProUGUI progress;
        public TextMeshProUGUI rank;

        public Image iconBg;
        
        public void OnClickCard()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curCharacter);
            curCharacter.Focus(0.1f);
        }

        /// <summary>
        /// The handler is removed from the previous student first, so a rebound card is never
        /// called by two students. A null or non-student character is still stored in curCharacter,
        /// but the texts keep their old values.
        /// </summary>
        public override void SetData(CharacterEntity character) {
            if (curCharacter?.Job is Student student) {
                student.OnSecondPropertyChanged -= RefreshData;
            } 
            curCharacter = character;
            if (!(curCharacter?.Job is Student stu))
                return;
            CharacterName.text = curCharacter.CharacterInfo.CharacterName;
            icon.sprite = character.CharacterInfo.Icon;
            stu.OnSecondPropertyChanged += RefreshData;
            // Called once here because the event only reports later changes.
            RefreshData();
            
            if (iconBg != null)
            {
                switch (character.Job.JobType)
                {
                    case CharacterJobType.student:
                        // The background tint follows the student's grade level.
                        iconBg.color = ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                        break;
                    case CharacterJobType.teacher:
                    case CharacterJobType.president:
                        iconBg.sprite = Singleton<AssetNs.GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                        break;
                }
            }
            
            if (!(curCharacter.Job is Student curStudent))
                return;
            var targetMajorValue = curStudent.TargetMajor;
            // Optional field; the UnityEngine.Object bool conversion treats an unassigned
            // reference as false.
            if (targetMajor)
            {
                targetMajor.text = targetMajorValue.GetName();
            }
        }

        /// <summary>
        /// Without this, the student's event would keep calling RefreshData on a destroyed card.
        /// </summary>
        private void OnDestroy()
        {
            if (curCharacter?.Job is Student student) {
                student.OnSecondPropertyChanged -= RefreshData;
            }
        }

        void RefreshData() {
            if (curCharacter?.Job is Student cur) {
                // Stats are shown floored to whole numbers.
                science.text = Mathf.FloorToInt(cur.SecondProperty.Science).ToString();
                culture.text = Mathf.FloorToInt(cur.SecondProperty.Culture).ToString();
                arts.text = Mathf.FloorToInt(cur.SecondProperty.Arts).ToString();
                sports.text = Mathf.FloorToInt(cur.SecondProperty.Sports).ToString();
                
                
                // A stat is good only when it is strictly above a third of the requirement times
                // the level: with a requirement of 90 and level 2 the threshold is 90 / 3 * 2 =
                // 60, so 61 shows good and 60 shows bad.
                science.color = cur.SecondProperty.Science > (cur.TargetMajor.requirement.Science / 3f * cur.Level) ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                culture.color = cur.SecondProperty.Culture > (cur.TargetMajor.requirement.Culture / 3f * cur.Level) ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                sports.color = cur.SecondProperty.Sports > (cur.TargetMajor.requirement.Sports / 3f * cur.Level) ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                arts.color = cur.SecondProperty.Arts > (cur.TargetMajor.requirement.Arts / 3f * cur.Level) ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                
                if (progress)
                {
                    // Progress is turned into an integer percentage, and 60 or more shows good.
                    var cur_progress = (cur.GetCurrentMajorProgress()).PercentNoSignInt();
                    progress.text = cur_progress.ToString();
                    progress.color = cur_progress >= 60 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }

                // A character with no matching live user gets an empty rank.
                if (Module<LiveNs.LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(curCharacter.Id, out var liveUser))
                {
                    rank.text = liveUser.ExamScoreRank.ToString();
                }
                else
                {
                    rank.text = "";
                }
            }
        }
    }
}
