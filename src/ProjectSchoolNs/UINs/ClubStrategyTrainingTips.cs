/*
 * Fills a tooltip that describes a club member's training at a court. SetData is the single entry
 * point: it shows the job's position conditions, then, unless the court is a match court, adds the
 * furniture, coach, facility efficiency, management and teacher-slot bonuses and the member's
 * talent into one total. Each bonus row is colored by checking its value against a threshold list
 * from the club rating config. The total drives the projected power gain and the overall training
 * rank, and it is printed at the end.
 */
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    public class ClubStrategyTrainingTips : MonoBehaviour
    {
        #region 位置Buff
        [Space]
        [SerializeField] private Transform positionEffectRoot = null;
        #endregion

        [SerializeField] private MemberJobDefinitionWidget memberJobDefinitionWidget = null;

        #region 训练能力数值
        public Image PowerIcon;
        public TMPro.TextMeshProUGUI PowerNameText;
        public TMPro.TextMeshProUGUI currentValueText;
        public TMPro.TextMeshProUGUI addValueText;
        #endregion

        #region 训练总等级
        [SerializeField] private TMPro.TMP_Text trainingLevel = null;
        [SerializeField] private Image trainingLevelIcon;
        #endregion

        #region 训练总效果
        [FormerlySerializedAs("sumTrainEffect")]
        [SerializeField] private TMPro.TMP_Text totalTrainEffect = null;
        #endregion

        #region 训练功能加成

        #region 天赋
        [Space]
        [SerializeField] private ValueElementCell_Tips talentEffectText = null;
        #endregion

        #region 能力加成

        [Space]
        [SerializeField] private Transform abilityRoot = null;
        #endregion

        #region 设施
        [SerializeField] private ValueElementCell_Tips teacherEffectText = null;
        [SerializeField] private ValueElementCell_Tips furnitureEffectText = null;
        [SerializeField] private ValueElementCell_Tips facilityEfficiencyEffectText = null;
        #endregion

        #region 经营功能
        [SerializeField] private ValueElementCell_Tips managementEfficiencyEffectText = null;
        [SerializeField] private ValueElementCell_Tips teacherSlotEffectText = null;
        #endregion
        
        [FormerlySerializedAs("TrainingGos")]
        [SerializeField] private GameObject trainingGos = null;

        #endregion

        public TMPro.TextMeshProUGUI trainPowerAddedPerUnit;

        /// <summary>
        /// Created lazily in SetData on first use and then kept, so later calls reuse the same
        /// container for ability rows.
        /// </summary>
        public SimpleElementContainer<ValueElementCell_Tips> subTips;
        /// <summary>
        /// Created lazily in SetData on first use and then kept, so later calls reuse the same
        /// container for position condition rows.
        /// </summary>
        public SimpleElementContainer<ClubPositionConditionElementCell> effectTips;

        public void SetData(ProjectSchoolNs.ClubNs.ClubWidget clubWidget, ProjectSchoolNs.ClubNs.MemberJobDefinition jobDefinition, ProjectSchoolNs.ClubNs.ClubMember member, ProjectSchoolNs.ClubNs.IClubCourt court)
        {
            // The court's ability train effect, shown in the furniture row and added to the total.
            var matchRate = court.Config.AbilityTrainEffect;
            
            memberJobDefinitionWidget.SetData(jobDefinition);
            
            var trainingRating = Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.config.TrainingRating;

            // GetLevel places v against the given thresholds and returns a two-part level; both
            // parts pick the text color and the background block color, and valueString is shown
            // as given.
            void AddScoreF(ValueElementCell_Tips c, string valueString, float v, float[] levels)
            {
                var levelId =  trainingRating.GetLevel(v, levels);
                var trp = ColorPlatteUtil.GetLevelKeyColor(levelId.Item1, levelId.Item2);
                var trg = ColorPlatteUtil.GetLevelBlockBGColor(levelId.Item1, levelId.Item2);
                c.SetData(valueString, trp, trg);
            }
            
            #region 训练基础加成计算
            // Running sum of every bonus applied below; it stays 0 on match courts because every
            // addition sits inside a !court.IsMatch branch.
            var totalTrainEffectValue = 0f; //训练总计算
            #endregion

            #region 位置Buff
            if (effectTips is null)
            {
                effectTips = new SimpleElementContainer<ClubPositionConditionElementCell>(
                    Zennerix.ObjectTable.GetUIPrefab<ClubPositionConditionElementCell>(),
                    positionEffectRoot);
            }

            using(var scope = effectTips.InitVisibleElementByScope())
            {
                // A job without conditions still gets one row filled with nulls, so the section is
                // never empty.
                if (jobDefinition.PAC.Length > 0)
                {
                    foreach (var con in jobDefinition.PAC)
                    {
                        // When member is null, the condition is shown with null character info.
                        scope.TakeOne()
                            .SetData(con, member?.Student.CharacterEntity.CharacterInfo);   
                    }
                }
                else
                {
                    scope.TakeOne().SetData(null, null);
                }
                #endregion
                
                #region 能力部分
                if (subTips is null)
                {
                    subTips = new SimpleElementContainer<ValueElementCell_Tips>(Zennerix.ObjectTable.GetUIPrefab<ValueElementCell_Tips>(), abilityRoot);
                }
                
                // Declared with using var inside the outer block, so it stays open until SetData
                // returns and covers the talent rows added further down.
                using var sScope = subTips.InitVisibleElementByScope();
                #endregion
                
                #region 设施部分
                if (!court.IsMatch)
                {
                    AddScoreF(furnitureEffectText, matchRate.SignedPercent(), matchRate, trainingRating.FurnitureTrainLevel);
                    totalTrainEffectValue += matchRate;
                    
                    // The coach row is hidden when no coach is assigned, and its bonus is then
                    // left out of the total.
                    teacherEffectText.gameObject.SetActive(clubWidget.coach != null);
                    if (clubWidget.coach != null)
                    {
                        AddScoreF(teacherEffectText, clubWidget.coachItem.SignedPercent(), clubWidget.coachItem, trainingRating.TeacherAbilityLevel);
                        totalTrainEffectValue += clubWidget.coachItem;
                    }
                    
                    // Subtracting 1 turns efficiency into a bonus: 1.2 gives 0.2 and 0.9 gives
                    // -0.1.
                    var tempFacilityEfficiencyValue = clubWidget.organization.efficiency - 1;

                    // The row is shown only for a positive bonus, but the value is added to the
                    // total in every case, zero and negative included.
                    facilityEfficiencyEffectText.gameObject.SetActive(tempFacilityEfficiencyValue > 0);
                    AddScoreF(facilityEfficiencyEffectText, tempFacilityEfficiencyValue.SignedPercent(), tempFacilityEfficiencyValue, trainingRating.FacilityEfficiencyLevel);
                    totalTrainEffectValue += tempFacilityEfficiencyValue;
                    #endregion

                    #region 经营功能
                    // A null or near-zero management bonus hides the row and adds nothing;
                    // Mathf.Approximately treats tiny float noise as zero.
                    if (clubWidget.TrainEffectAddition is not null && !Mathf.Approximately(clubWidget.TrainEffectAddition.Value, 0))
                    {
                        managementEfficiencyEffectText.gameObject.SetActive(true);
                        AddScoreF(managementEfficiencyEffectText, clubWidget.TrainEffectAddition.Value.SignedPercent(), clubWidget.TrainEffectAddition.Value, trainingRating.ManagementFuncLevel);
                        
                        totalTrainEffectValue += clubWidget.TrainEffectAddition.Value;
                    }
                    else
                    {
                        managementEfficiencyEffectText.gameObject.SetActive(false);
                    }

                    if (clubWidget.TeacherSlotEffectAddition is not null && !Mathf.Approximately(clubWidget.TeacherSlotEffectAddition.Value, 0))
                    {
                        teacherSlotEffectText.gameObject.SetActive(true);
                        AddScoreF(teacherSlotEffectText, clubWidget.TeacherSlotEffectAddition.Value.SignedPercent(), clubWidget.TeacherSlotEffectAddition.Value, trainingRating.TeacherSlotLevel);
                        totalTrainEffectValue += clubWidget.TeacherSlotEffectAddition.Value;
                    }
                    else
                    {
                        teacherSlotEffectText.gameObject.SetActive(false);
                    }
                    #endregion
                }

                if (member is not  null)
                {
                    #region 训练基础加成计算
                    if (!court.IsMatch)
                    {
                        // Talent is shown in its own row and added to the total; the per-property
                        // rows below are display only and leave the total unchanged.
                        AddScoreF(talentEffectText, member.talent.SignedPercent(), member.talent, trainingRating.TalentLevel);
                        totalTrainEffectValue += member.talent;
                        foreach (var d in clubWidget.ClubConfig.TelentUsage)
                        {
                            #region 天赋显示
                            // One row per talent usage entry, with the value computed from the
                            // member's character info.
                            var tempData = sScope.TakeOne();
                            tempData.SetTitle(d.GetPropertyName(), d.GetSprite()); 
                            var value = d.GetFinalValue(member.Student.CharacterEntity.CharacterInfo);
                            AddScoreF(tempData, value.SignedPercent(), value, d.GetRatingList());
                            #endregion
                        }
                    }
                    #endregion

                    #region 训练能力
                    var currentValue = member.scoreFloat;

                    // The projected gain is the total bonus scaled by trainpowerRate, so a total
                    // of 0.5 at a rate of 20 gives 10; trainPowerAdded below works out to this
                    // same value.
                    var tempValue = totalTrainEffectValue * Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.config.trainpowerRate;
                    var addValue = currentValue + tempValue;

                    var config = Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.config;
                    var trainPowerAdded = addValue - currentValue;
                    
                    #region 能力项
                    PowerIcon.sprite = config.powerDefinition.icon;
                    PowerNameText.text = config.powerDefinition.name;
                    currentValueText.text = member.score.ToString("0");
                    // Shown only when the floored percentage is non-zero: 0.005 floors to 0 and is
                    // hidden, while -0.005 floors to -1 and is shown.
                    addValueText.gameObject.SetActive(Mathf.FloorToInt(member.clubJobPowerAdd * 100) != 0);
                    addValueText.text = member.clubJobPowerAdd.SignedPercent();
                    if (!court.IsMatch)
                    {
                        // Rounded down for display, so 9.8 shows as 9.
                        trainPowerAddedPerUnit.text = Mathf.FloorToInt(trainPowerAdded).ToString();
                        // The first part of the level is lowered by one before the cast, so level
                        // 1 maps to LevelRank value 0.
                        var levelRank = (LevelRank)(trainingRating.GetLevel(totalTrainEffectValue, trainingRating.ScoreLevel).Item1 - 1);
                        // Both rank widgets are optional and are checked with Unity's object truth
                        // test.
                        if (trainingLevel)
                        {
                            trainingLevel.text = TextTable.LevelRankText(levelRank);
                            trainingLevel.color = ColorPlatteUtil.GetLevelRankColor(levelRank);
                        }

                        if (trainingLevelIcon)
                        {
                            trainingLevelIcon.sprite = AssetNs.SpriteTable.GetLevelRank(levelRank);
                        }
                    }
                    #endregion

                    #endregion
                }
                
                // Printed even when there is no member, and then it covers only the court and club
                // bonuses.
                if (totalTrainEffect)
                {
                    totalTrainEffect.text = totalTrainEffectValue.Percent();
                }

                // Training-only widgets are hidden on match courts, where no bonuses were added
                // up.
                trainingGos.SetActive(!court.IsMatch);
            }
        }
    }
}
