/*
 * Animates a club member's recommendation points rising from an old value to a new one, on a
 * progress bar toward the next recommended school. SetData fills the member's icon, name, job
 * badge, grade color and current recommended school, then SetPoint resets the animation and picks
 * the target school for the old value. Update lerps the points upward in unscaled time. When the
 * bar fills it starts the tween, and OnTweenArrived rewinds it and moves to the next school before
 * the lerp continues. With WaitingForTrigger set, nothing moves until IsTrigger is true.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityExtensions.Tween;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.ClubNs;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public class StudentRecommendChangedUIWidget : MonoBehaviour
    {
        [SerializeField] Image characterIconImg;
        [SerializeField] TMP_Text characterNameTxt;
        [SerializeField] MemberJobDefinitionWidget memberJobDefinitionWidget;
        [SerializeField] RecommendProgressUIElement progressElement;
        [SerializeField] TweenPlayer tweenPlayer;
        [SerializeField] float valueLerpTime = 2f;
        [SerializeField] float delayPlayTime = 0.5f;
        [SerializeField] GameObject curSchoolGo;
        [SerializeField] SimpleContentUI curSchoolUI;
        [SerializeField] TipsProxy TipsProxy;
        [SerializeField] Image sexBG;

        public bool WaitingForTrigger;
        [System.NonSerialized]
        public bool IsTrigger;
        ClubMember clubMember;
        int startPoint;
        int oldPoint;
        int newPoint;
        float curPoint;
        ClubRecommendSchool targetSchool;

        float time;
        float startTime;

        void Awake()
        {
            if (tweenPlayer)
            {
                // Registered once in Awake, so every forward arrival of the tween advances the
                // target school.
                tweenPlayer.onForwardArrived += OnTweenArrived;
            }
        }
        public void SetData(ClubMember clubMember, int oldPoint, int newPoint)
        {
            this.clubMember = clubMember;
            characterIconImg.sprite = clubMember.Student.CharacterEntity.CharacterInfo.Icon;
            characterNameTxt.text = clubMember.Student.CharacterEntity.Name;

            if (memberJobDefinitionWidget)
            {
                memberJobDefinitionWidget.SetData(clubMember.job);
            }

            SetPoint(oldPoint, newPoint);

            if (sexBG)
            {
                sexBG.color = ColorPlatteUtil.GetGradeColor(clubMember.Student.Level);
            }

            if (curSchoolGo)
            {
                bool haveTargetSchool = clubMember.TryGetRecommendSchool(out var targetSchool, out var tier);

                // Without a recommended school, the label shows localized text for the literal key
                // and no tips callback is set.
                if (haveTargetSchool && curSchoolUI)
                {
                    curSchoolUI.SetData(targetSchool.nameI18n.GetText());
                    curSchoolUI.Text.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                    TipsProxy.SetCallback(GetTips);
                }
                else
                {
                    curSchoolUI.Text.text = Framework.I18nMgr.GetText("未被保送");
                    curSchoolUI.Text.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                }
            }
        }

        public void SetPoint(int oldPoint, int newPoint)
        {
            this.oldPoint = oldPoint;
            this.newPoint = newPoint;
            // curPoint restarts at the old value and the tween is stopped and rewound, so each
            // SetPoint replays the animation from the beginning.
            this.curPoint = oldPoint;
            time = 0;
            startTime = 0;
            if (tweenPlayer)
            {
                tweenPlayer.enabled = false;
                tweenPlayer.normalizedTime = 0;
            }
            RefreshTargetSchool(oldPoint, false);
            RefreshProgress(oldPoint, newPoint);
        }

        void OnTweenArrived()
        {
            time = 0;
            if (tweenPlayer)
            {
                tweenPlayer.enabled = false;
                tweenPlayer.normalizedTime = 0;
            }
            // (int)curPoint truncates the animated value. next is true, so a value sitting on a
            // threshold moves on to the following school.
            RefreshTargetSchool((int)curPoint, true);
            RefreshProgress((int)curPoint, newPoint);
        }

        /// <summary>
        /// Walks recommendSchools in array order and stops at the first threshold not yet passed;
        /// startPoint ends as the previous threshold, or 0 for the first. With next false, a value
        /// equal to a threshold stays on that school; with next true, it moves on. The last school
        /// is chosen once every earlier one is passed. Example with thresholds 10, 30, 60 and 30
        /// points: next false gives the 30 school starting from 10, while next true gives the 60
        /// school starting from 30.
        /// </summary>
        void RefreshTargetSchool(int recommendPoint, bool next)
        {
            var recommendSchools = clubMember.ClubWidget.Club.ClubConfig.recommendSchools;
            targetSchool = null;
            startPoint = 0;
            for (int i = 0; i < recommendSchools.Length; i++)
            {
                int lastPoint = startPoint;
                startPoint = recommendSchools[i].pointNeeded;
                bool isLast = i == recommendSchools.Length - 1;
                //推荐点到达下一个推荐目标，则显示下一个目标，除非本目标已经是最后目标了，
                if (next)
                {
                    if (recommendPoint >= recommendSchools[i].pointNeeded && !isLast) continue;
                }
                if (recommendPoint > recommendSchools[i].pointNeeded && !isLast) continue;

                targetSchool = recommendSchools[i];
                startPoint = lastPoint;
                break;
            }
        }

        void RefreshProgress(int recommendPoint, int finalPoint)
        {
            // Both values are fractions of the segment from startPoint to the target's threshold,
            // clamped to 0..1. With start 10, target 30 and oldPoint 15, the old marker sits at
            // 0.25; once the target has moved past it, the marker clamps to 0.
            var progress = Mathf.Clamp01((float)(recommendPoint - startPoint) / (targetSchool.pointNeeded - startPoint));
            var oldProgress = Mathf.Clamp01((float)(oldPoint - startPoint) / (targetSchool.pointNeeded - startPoint));
            progressElement.SetData(targetSchool, progress, finalPoint);
            progressElement.SetOldProgress(oldProgress);
        }

        void Update()
        {
            // In trigger mode the animation waits for IsTrigger. Otherwise a positive startTime is
            // first counted down in unscaled time.
            if (this.WaitingForTrigger)
            {
                if (!this.IsTrigger) return;
            }
            else if (delayPlayTime > 0 && startTime > 0)
            {
                startTime -= Time.unscaledDeltaTime;
                return;
            }
            if (curPoint >= newPoint)
                return;

            // Without a tweenPlayer, Update never advances curPoint.
            if (tweenPlayer)
            {
                // The points hold still while the tween plays; the lerp resumes once
                // OnTweenArrived disables it.
                if (tweenPlayer.enabled == false)
                {
                    time += Time.unscaledDeltaTime;
                    // time keeps growing, so the lerp factor reaches 1 after valueLerpTime seconds
                    // of unscaled time (2 by default). curPoint then lands on newPoint, which ends
                    // the animation at the check above.
                    curPoint = Mathf.Lerp(curPoint, newPoint, time / valueLerpTime);
                    var progress = Mathf.Clamp01((curPoint - startPoint) / (targetSchool.pointNeeded - startPoint));
                    progressElement.SetProgress(progress);
                    if (progress >= 1)
                    {
                        // A full bar hands over to the tween, and OnTweenArrived then rewinds it
                        // and advances the target school.
                        tweenPlayer.SetForwardDirectionAndEnabled();
                    }
                }
            }
        }

        GameObject GetTips()
        {
            // Returns null, meaning no tip, when the member has no recommended school. Otherwise
            // the tip shows the floored recommendation points.
            clubMember.TryGetRecommendSchool(out var targetSchool, out _);

            if (targetSchool == null) return null;

            var tips = ObjectTable.GetUIDataInstanceComponment<TargetSchoolMajorTips>();
            tips.SetData(targetSchool, Mathf.FloorToInt(clubMember.ability.recommendPoint));
            return tips.gameObject;
        }
    }

}
