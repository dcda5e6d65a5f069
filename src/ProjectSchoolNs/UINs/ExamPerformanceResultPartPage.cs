/*
 * Fills the exam result summary: this exam's pass count, pass rate, rank, assessment level,
 * influence change and contribution reward per currency. Beside these it shows "last time" figures
 * from the examination module's previous result record, or the same not-available text on every
 * history label when there is none. Reward amounts go into one label per currency through
 * CurrencyTxts, indexed by the CurrencyType value. Currencies with no reward entry show 0.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs.UINs
{
    public class ExamPerformanceResultPartPage : ExamPerformancePartPage
    {
        [SerializeField]
        TextMeshProUGUI passCount;
        [SerializeField]
        TextMeshProUGUI passPersent;
        [SerializeField]
        TextMeshProUGUI level;
        public Image levelIcon;

        public TMP_Text AttractionCountTxt;

        public TMP_Text MoneyTxt;

        public ValueElementCell_Influence MoneyPrefab;

        public Transform MoneyPrefabRoot;

        public TMP_Text passHistoryCount;

        public TMP_Text passHistoryPersent;

        public TMP_Text stayHistoryCount;

        public TMP_Text historyLevel;

        public TMP_Text rank;

        public TMP_Text rankHistory;


        [SerializeField]
        private TextMeshProUGUI moneyTxt, cultureTxt, scienceTxt, artsTxt, sportsTxt;

        FrameworkNs.UINs.SimpleElementContainer<ValueElementCell_Influence> moneyItems;

        private TextMeshProUGUI[] currencyTxts;

        /// <summary>
        /// Built on first access and indexed by (int)CurrencyType, so this order must line up with
        /// the enum values: money, arts, science, culture, sports.
        /// </summary>
        private TextMeshProUGUI[] CurrencyTxts { 
            get
            {
                if(currencyTxts == null)
                {
                    currencyTxts=new TextMeshProUGUI[]
                    {
                        moneyTxt,artsTxt,scienceTxt,cultureTxt, sportsTxt
                    };
                }
                return currencyTxts;
            }
        }


        public override void SetData(SchoolExamResult schoolExamResult)
        {
            var score = FrameworkNs.Module<ExaminationModule>.Instance. LastExamResultRecord;
            if (score == null)
            {
                passHistoryCount.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
                passHistoryPersent.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
                historyLevel.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
                rankHistory.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
                stayHistoryCount.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
            }
            else
            {
                passHistoryCount.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + score.PassedCount.ToString() + "/" + score.TotalCount.ToString() + FrameworkNs.Framework.I18nMgr.GetText("UI人","人");
                // A zero or negative total would make the rate meaningless, so the previous rate
                // shows 0% and the level shows the horrible assessment.
                if (score.TotalCount <= 0)
                {
                    passHistoryPersent.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + (0).ToString() + "%";
                    historyLevel.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + TextTable.GetExamAssess(ExamAssess.horrible).Item1;
                }
                else
                {
                    // Rounded by the "0" format, e.g. 7 passed of 9 gives 77.77…, shown as 78%.
                    passHistoryPersent.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + (((float)score.PassedCount / score.TotalCount) * 100).ToString("0") + "%";
                    var assess = TextTable.GetExamAssess(score.ExamAssess);
                    historyLevel.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + assess.Item1;
                }

                rankHistory.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：")+ FrameworkNs.Framework.I18nMgr.GetFormartText("第{0}名", score.ScoreRank.ToString());
                var isLast = false;
                // Starting at the second-to-last record and breaking after one pass, this reads
                // only that record's FailCount; with fewer than two records the loop never runs
                // and isLast stays false.
                for (int i = FrameworkNs.Module<ExaminationModule>.Instance.ExamResultRecords.Count -2 ; i >=0; i--)
                {
                    var item = FrameworkNs.Module<ExaminationModule>.Instance.ExamResultRecords[i];
                    
                    stayHistoryCount.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：") + item.FailCount.ToString()+ FrameworkNs.Framework.I18nMgr.GetText("UI人", "人");
                    isLast = true;
                    break;
                }
                if (!isLast)
                {
                    stayHistoryCount.text = FrameworkNs.Framework.I18nMgr.GetText("上一次：无");
                }
            }
            // The rank page's SetData also assigns ScoreRank on this same result object.
            rank.text = FrameworkNs.Framework.I18nMgr.GetText("本次排名：") + FrameworkNs.Framework.I18nMgr.GetFormartText("第{0}名",schoolExamResult.ScoreRank.ToString());

            // 及格人数
            passCount.text = schoolExamResult.PassedCount.ToString() + "<size=24>/" + schoolExamResult.TotalCount.ToString() + FrameworkNs.Framework.I18nMgr.GetText("UI人", "人")+ "</size>";
            // 平均超标率
            passPersent.text = (schoolExamResult.TotalCount <= 0 ? 0f : (float)schoolExamResult.PassedCount / schoolExamResult.TotalCount * 100).ToString("0") + "<size=24>%</size>";
            // 奖励逻辑
            var unreceivedTypes = new System.Collections.Generic.HashSet<CurrencyType>
            {
                CurrencyType.Gold, CurrencyType.CultureScore, CurrencyType.ScienceScore, CurrencyType.SportsScore, CurrencyType.ArtsScore
            };
            
            // Each reward writes a signed amount into its currency's label and removes that
            // currency from the unreceived set; if a currency repeats, the last amount is shown.
            foreach (var reward in schoolExamResult.ContributionRewards)
            {
                CurrencyTxts[(int)reward.CurrencyType].text = TextUtil.AddOrMinus(reward.Amount);
                unreceivedTypes.Remove(reward.CurrencyType);
            }
            
            // Currencies left in the set are set to "0", so values from a previous display are not
            // carried over.
            foreach (var missingType in unreceivedTypes)
            {
                CurrencyTxts[(int)missingType].text = 0.ToString();
            }
            //学校等级
            var asses = TextTable.GetExamAssess(schoolExamResult.ExamAssess);
            // The assessment tuple gives the text as Item1 and its color as Item2.
            level.text = asses.Item1;
            level.color = asses.Item2;
            levelIcon.sprite = SpriteTable.GetLevelMarkSprite(schoolExamResult.ExamAssess);
            // 人气
            AttractionCountTxt.text = string.Format("{0}{1}", schoolExamResult.InfluenceAdded >= 0 ? "+" : "", schoolExamResult.InfluenceAdded);
            // 刷新奖励
            RefreshReward(schoolExamResult);
        }
        private void RefreshReward(SchoolExamResult schoolExamResult)
        {
        }
    }
}
