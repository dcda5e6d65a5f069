/*
 * Shows a student in the live session as a card with name, icon, current score, total score and
 * score rank. SetData moves the card's handler on OnSecondPropertyChanged from the old student to
 * the new one and then fills the card. That event is what triggers RefreshData, which reads the
 * scores from the live module's user for this character. Clicking the card selects the character
 * on the map and focuses it, and OnDestroy removes the handler.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.LiveNs;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.UI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.DataNs;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class LiveUserScoreCard : CharacterCardV2
    {
        public TextMeshProUGUI CharacterName;
        public TextMeshProUGUI CurScore;
        public TextMeshProUGUI TotalScore;
        public TextMeshProUGUI Rank;

        public Image iconBg;

        /// <summary>
        /// A null or non-student character is stored, but the displayed texts keep their previous
        /// values.
        /// </summary>
        public override void SetData(CharacterEntity character)
        {
            if (curCharacter?.Job is Student student)
            {
                student.OnSecondPropertyChanged -= RefreshData;
            }

            curCharacter = character;
            if (!(curCharacter?.Job is Student stu))
                return;

            CharacterName.text = curCharacter.CharacterInfo.CharacterName;
            icon.sprite = character.CharacterInfo.Icon;

            stu.OnSecondPropertyChanged += RefreshData;

            RefreshData();

            // Students get a background tint by grade level; teacher and president jobs get a
            // background sprite by category.
            if (iconBg != null)
            {
                switch (character.Job.JobType)
                {
                    case CharacterJobType.student:
                        iconBg.color = ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                        break;
                    case CharacterJobType.teacher:
                    case CharacterJobType.president:
                        iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(
                            (character.Job as Teacher)
                            .CategoryType);
                        break;
                }
            }
        }

        public void OnClickCard()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curCharacter);
            curCharacter.Focus(0.1f);
        }

        private void OnDestroy()
        {
            if (curCharacter?.Job is Student student)
            {
                student.OnSecondPropertyChanged -= RefreshData;
            }
        }

        void RefreshData()
        {
            // When no live user matches the character id, the previous score texts stay unchanged.
            if (Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(curCharacter.Id, out var liveUser))
            {
                CurScore.text = liveUser.Score.ToString();
                TotalScore.text = liveUser.TotalScore.ToString();
                Rank.text = liveUser.ScoreRank.ToString();
            }
        }
    }
}
