/*
 * Fills a tooltip with a team's power breakdown: final score, base score and the strategy
 * proficiency factor, each formatted for display. When a court is given, it also adds up each
 * student's ability effect from the court's training config through the club widget. It multiplies
 * that sum by the training proficiency factor to show how much training changes final power. The
 * extra "trains" objects appear only in that case. Awake starts the intro tween as soon as the
 * tooltip is created.
 */
using FrameworkNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class ClubFormationTips : MonoBehaviour 
    {
        [SerializeField] 
        TweenPlayer tween;
        
        [SerializeField]
        private TextMeshProUGUI finalPowerText;
        [SerializeField]
        private TextMeshProUGUI basePowerText;
        [SerializeField]
        private TextMeshProUGUI proficiencyEffectText;
        [SerializeField]
        private TextMeshProUGUI finalPowerDeltaText;
        [SerializeField]
        private TextMeshProUGUI basePowerDeltaText;
        [SerializeField]
        private TextMeshProUGUI proficiencyEffectDeltaText;

        /// <summary>
        /// Objects that belong only to the training view. SetData shows them when a court is given
        /// and hides them otherwise, and null entries are skipped.
        /// </summary>
        [SerializeField] 
        private GameObject[] trains;

        private void Awake()
        {
            tween.PlayForwardFromStart();
        }

        public void SetData(ClubTeam team, IClubCourt clubCourt = null)
        {
            var score = team.GetScoreV2();
            var baseScore = team.GetBaseScoreV2();
            
            // Factor for the strategy category on its own. The next line asks for the factor that
            // includes the court's training, and clubCourt may be null there.
            var proficiencyEffect = FrameworkNs.Module<ClubModule>.Instance.GetStrategyPowerProficiencyFactor(team.StrategyCategoryRuntime);
            var trainProficiency = Module<ClubModule>.Instance.GetTrainStrategyPowerProficiencyFactor(team.StrategyCategoryRuntime, clubCourt);
            // Format "0" rounds to a whole number, so 123.6 is shown as "124".
            finalPowerText.text = score.ToString("0");
            basePowerText.text = baseScore.ToString("0");
            proficiencyEffectText.text = proficiencyEffect.Percent2();

            if (clubCourt != null)
            {
                var clubWidget = clubCourt.Club.ClubWidget;
                // Starts at zero, so a team without valid students shows a delta of 0.
                var abilityTotalEffect = 0f;
                var abilityTrainEffect = clubCourt.Config.AbilityTrainEffect;
                
                foreach (var student in team.students)
                {
                    // Empty slots and students that have no club membership add nothing to the
                    // total.
                    if (student == null || student.clubMember == null)
                    {
                        continue;
                    }
                    var effect = clubWidget.GetAbilityEffect(student.clubMember, abilityTrainEffect);
                    abilityTotalEffect += effect;
                }
                
                // 计算 AbilityEffect 对最终实力的影响
                var finalPowerDelta = trainProficiency * abilityTotalEffect;

                // Example: a training factor of 1.2 and a summed ability effect of 50 give a delta
                // of 60, shown as "60".
                finalPowerDeltaText.text = finalPowerDelta.ToString("0");
                basePowerDeltaText.text = abilityTotalEffect.ToString("0");
                // Gain in factor from training. For example, 1.25 − 1.10 = 0.15 is passed to
                // Percent2.
                proficiencyEffectDeltaText.text = (trainProficiency - proficiencyEffect).Percent2();
                
                if (trains != null)
                {
                    foreach (var t in trains)
                    {
                        if (t)
                        {
                            t.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                // Without a court the training objects are hidden, so a reused tooltip does not
                // keep them visible from an earlier call.
                if (trains != null)
                {
                    foreach (var t in trains)
                    {
                        if (t)
                        {
                            t.SetActive(false);
                        }
                    }
                }
            }


        }
    }
}
