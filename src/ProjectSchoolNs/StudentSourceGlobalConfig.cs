/*
 * Holds the tuning data for student sources as a Unity ScriptableObject config, and defines the
 * investment items a player can buy for a source. The config is reached through a static accessor
 * on the config manager, and its batch proportions, batch count and batch interval all follow the
 * current game loop speed. Each investment item derives from an abstract base that prices the
 * purchase, fills a DonateInfo for the UI, builds a tip, opens a confirmation flow and then
 * applies the effect. The property and family items push their change to enrolled students and
 * recruitable candidates from the same source, while the major item updates candidates and asks
 * the student module to recheck majors. Each concrete item finishes by recording the player's
 * investment on the source and raising the change callbacks.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.Serializtion;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExcelUtilities;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Asset-backed config that a designer creates from the editor menu; at runtime it is not
    /// loaded directly but fetched through the static instance property.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Character/StudentSourceGlobalConfig", fileName = "StudentSourceGlobalConfig")]
    [I18nText()]
    public class StudentSourceGlobalConfig : ScriptableObject, IConfig
    {
        public List<StudentSourcetABLEelement> nsData;
        public List<StudentSourcetABLEelement> pcData;
        public I18nText[] examResultText;
        public StakeLevel[] stakeLevels;

        /// <summary>
        /// SerializeReference lets this array hold instances of the concrete subclasses of the
        /// abstract investment item, each keeping its own fields when the asset is saved.
        /// </summary>
        [SerializeReference]
        public StudentSourceInvestItem[] investItems;
        public float playerLocalInitialInvestmentStake = 0.4f;
        public float playerInitialInvestmentStake = 0.4f;
        public float enemyInitialInvestmentStake =0.2f;
        public float kickOutStake = 0.1f;
        public float recommondMoneyThreshold = 0.1f;

        public float developmentStartStake = 0.03f;
        public float refreshDevelopmentThreshold = 0.01f;
        public float fakeDevelopmentStake = 0.01f;


        public PlayerWeeklyInvestItem[] weeklyInvestItems;

        public float[] batchProportion;
        public float[] batchProportion2;
        public float[] batchProportion4;

        /// <summary>
        /// Picks one of the three arrays from the current game loop speed: fast uses
        /// batchProportion, Normal uses batchProportion2, slow uses batchProportion4, and any other
        /// value falls back to batchProportion.
        /// </summary>
        public float[] BatchProportion => FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed switch
        {
             GameLoopSpeed.fast => batchProportion,
             GameLoopSpeed.Normal => batchProportion2,
             GameLoopSpeed.slow => batchProportion4,
             _=> batchProportion,
        };

        public float studentFailPunishment = 0.01f;
        public FrameworkNs.Serializtion.SerializableTuple<int,CharacterCustomPropertyType>[] layerProperties;

        /// <summary>
        /// Splits the total time, scaled by the loop week, evenly across the batches. Example: with
        /// totalTime 2160, a LoopWeek of 1 and a four-entry proportion array, each batch interval
        /// is 2160 * 1 / 4 = 540.
        /// </summary>
        public float batchInterval
        {
            get
            {
                return totalTime*FrameworkNs.Module<GameLoopSpeedModule>.Instance.LoopWeek / batchCount;
            }
        }


        /// <summary>
        /// Follows the array chosen by BatchProportion, so changing the loop speed changes both the
        /// count and the batchInterval derived from it.
        /// </summary>
        public int batchCount { get { return BatchProportion.Length; } }



        public Color localPieChartColor = Color.gray;
        public Color playerPieChartColor = Color.cyan;

        /// <summary>
        /// Looked up through the config manager on every access; this class keeps no cached
        /// reference of its own.
        /// </summary>
        public static StudentSourceGlobalConfig instance
        {
            get
            {
                return Framework.ConfigMgr.GetConfig<StudentSourceGlobalConfig>();
            }
        }

        /// <summary>
        /// Folds to 2160 at compile time; only batchInterval reads it.
        /// </summary>
        private const float totalTime = 360f * 6;


        /// <summary>
        /// One table row; each SimpleExcelProperty attribute names the column its field is filled
        /// from.
        /// </summary>
        [System.Serializable]
        public class StudentSourcetABLEelement
        {
            [SimpleExcelProperty("id")]
            public string id;
            [SimpleExcelProperty("layer")]
            public int layer;
            [SimpleExcelProperty("name")]
            public string name;
            [SimpleExcelProperty("totalCount")]
            public int totalCount;
            [SimpleExcelProperty("platform")]
            public string platform;


            /// <summary>
            /// Builds a row from a StudentSourceConfigV2 entry, turning its id into a string and
            /// copying layer and name.
            /// </summary>
            public static StudentSourcetABLEelement CreateData(StudentSourceConfigV2 data)
            {
                StudentSourcetABLEelement newone = new StudentSourcetABLEelement();
                newone.id = data.id.ToString();
                newone.layer = data.layer;
                newone.name = data.name;
                // Only the first level's totalCount is used, so the source data must have at least
                // one level or the indexer throws.
                newone.totalCount = data.levels[0].totalCount;
                newone.layer = data.layer;
                // The platform column is always set to the Windows player name, whatever the
                // source data holds.
                newone.platform = RuntimePlatform.WindowsPlayer.ToString();
                return newone;
            }
        }
    }

    /// <summary>
    /// One tier of stake: an upper bound, a localized label and an icon sprite name, the icon drawn
    /// at 30 by 30.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public class StakeLevel
    {
        public float maxStake;
        public I18nText textI18n;

        [SpriteAsset(30, 30)]
        public string icon;
    }

    /// <summary>
    /// Plain carrier that the investment items fill for the UI: whether a donation is allowed, plus
    /// current and next display text and icons.
    /// </summary>
    public class DonateInfo
    {
        public bool CanDonate;
        public string CurrentDisplay;
        public string NextDisplay;
        public Sprite CurrentIcon;
        public Sprite NextIcon;
    }


    /// <summary>
    /// Base for every investment item. Subclasses supply the price, the DonateInfo contents and the
    /// tip, and may override how the purchase starts and how it is applied.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public abstract class StudentSourceInvestItem
    {
        [UniqueId]
        public long ID;
        public I18nText nameI18n;
        public Sprite post;
        public float stake = 0.01f;

        public CurrencyType Donatetype;
        /// <summary>
        /// Unity does not serialize delegate fields, so this is null after loading until code
        /// assigns it; every invocation uses the null-conditional call.
        /// </summary>
        public System.Action onDonate;

        /// <summary>
        /// Allocates a fresh DonateInfo and lets the subclass fill it, so callers never share one
        /// instance between calls.
        /// </summary>
        public DonateInfo GetDontateInfo(StudentSourceInstance studentSource)
        {
            DonateInfo donateInfo = new DonateInfo();
            GetDontateInfo(studentSource, donateInfo);
            return donateInfo;
        }

        public abstract CurrencyPacket GetCost(StudentSourceInstance modifySource);
        protected abstract void GetDontateInfo(StudentSourceInstance studentSource, DonateInfo donateInfo);

        public abstract UnityEngine.GameObject OnGetTips(StudentSourceInstance studentSource);

        /// <summary>
        /// Does nothing by default; the concrete items override it to open their confirmation UI.
        /// </summary>
        public virtual void OnBeginDonate(StudentSourceInstance studentSource)
        {

        }

        /// <summary>
        /// Default apply step: charge the current price with this item's stake, then run the item
        /// callback, then the source's change callback, so listeners see the investment already
        /// recorded.
        /// </summary>
        public virtual void OnDonate(StudentSourceInstance modifySource)
        {
            modifySource.PlayerInvest(GetCost(modifySource), stake);
            onDonate?.Invoke();
            modifySource.onDataChanged?.Invoke();
        }

    }

    /// <summary>
    /// Investment that raises one base property range of a source by growUp per step, with the
    /// price scaled by curves on the current property value.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public class BasePPTModifyer:StudentSourceInvestItem
    {
        public BasePropertyType type;
        public int growUp;
        public CurrencyPacket baseCurrency;
        public AnimationCurve MoneyByPerpertyValue;
        public AnimationCurve contributionByPerpertyValue;
        public AnimationCurve PTAPByPerpertyValue;

        /// <summary>
        /// Prices a single step from the midpoint of the chosen ability range; a type outside the
        /// four handled cases leaves the value at 0. Example: a range of (10, 14) gives 12.
        /// </summary>
        public override CurrencyPacket GetCost(StudentSourceInstance modifySource)
        {
            float baseValue = 0;

            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    baseValue= (modifySource.PerceptivityAbilityRange.x + modifySource.PerceptivityAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Intelligence:
                    baseValue = (modifySource.IntelligenceAbilityRange.x + modifySource.IntelligenceAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Memory:
                    baseValue = (modifySource.MemoryAbilityRange.x + modifySource.MemoryAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Corporeity:
                    baseValue = (modifySource.CorporeityAbilityRange.x + modifySource.CorporeityAbilityRange.y) / 2;
                    break;
            }

            return GetCostByValue(baseValue);
        }

        /// <summary>
        /// Prices count steps by summing single-step costs at rising values; count 0 or less
        /// returns an empty packet.
        /// </summary>
        public CurrencyPacket GetCost(StudentSourceInstance modifySource,int count)
        {
            float baseValue = 0;
            CurrencyPacket currencyPacket = new CurrencyPacket();
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    baseValue = (modifySource.PerceptivityAbilityRange.x + modifySource.PerceptivityAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Intelligence:
                    baseValue = (modifySource.IntelligenceAbilityRange.x + modifySource.IntelligenceAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Memory:
                    baseValue = (modifySource.MemoryAbilityRange.x + modifySource.MemoryAbilityRange.y) / 2;
                    break;
                case BasePropertyType.Corporeity:
                    baseValue = (modifySource.CorporeityAbilityRange.x + modifySource.CorporeityAbilityRange.y) / 2;
                    break;
            }

            // Each step is priced one point higher than the last. Example: midpoint 12 and count 3
            // add the costs at 12, 13 and 14.
            for (int i = 0; i < count; i++)
            {
                currencyPacket += GetCostByValue(baseValue);
                baseValue += 1;
            }

            return currencyPacket;
        }

        /// <summary>
        /// Starts from baseCurrency and replaces Gold, the four contributions and PTAPoint with
        /// curve-scaled values; any field not reassigned here carries over from baseCurrency. All
        /// four contributions share one curve.
        /// </summary>
        private CurrencyPacket GetCostByValue(float baseValue)
        {
            CurrencyPacket newOne = baseCurrency;
            // CeilToInt rounds any fraction up. Example: Gold 100 and a curve value of 1.234 give
            // ceil(123.4) = 124.
            newOne.Gold = Mathf.CeilToInt(baseCurrency.Gold * MoneyByPerpertyValue.Evaluate(baseValue));
            newOne.IntelligenceContribution = Mathf.CeilToInt(baseCurrency.IntelligenceContribution * contributionByPerpertyValue.Evaluate(baseValue));
            newOne.PerceptivityContribution = Mathf.CeilToInt(baseCurrency.PerceptivityContribution * contributionByPerpertyValue.Evaluate(baseValue));
            newOne.CorporeityContribution = Mathf.CeilToInt(baseCurrency.CorporeityContribution * contributionByPerpertyValue.Evaluate(baseValue));
            newOne.MemoryContribution = Mathf.CeilToInt(baseCurrency.MemoryContribution * contributionByPerpertyValue.Evaluate(baseValue));
            newOne.PTAPoint = Mathf.CeilToInt(baseCurrency.PTAPoint * PTAPByPerpertyValue.Evaluate(baseValue));
            return newOne;
        }

        /// <summary>
        /// Always allows donating. Unlike GetCost, the midpoint is truncated to an int before
        /// display, and the next value adds only a single growUp.
        /// </summary>
        protected override void GetDontateInfo(StudentSourceInstance studentSource, DonateInfo donateInfo)
        {

            donateInfo.CanDonate = true;


            float baseValue = 0;

            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    // The cast truncates. Example: a range of (10, 13) gives 11.5, displayed as
                    // 11.
                    baseValue = (int)((studentSource.PerceptivityAbilityRange.x + studentSource.PerceptivityAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Intelligence:
                    baseValue = (int)((studentSource.IntelligenceAbilityRange.x + studentSource.IntelligenceAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Memory:
                    baseValue = (int)((studentSource.MemoryAbilityRange.x + studentSource.MemoryAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Corporeity:
                    baseValue = (int)((studentSource.CorporeityAbilityRange.x + studentSource.CorporeityAbilityRange.y) / 2);
                    break;
            }



            var nexValue = (int)(baseValue + growUp);

            donateInfo.CurrentIcon = SpriteTable.GetBasePropertyIcon(type, SpriteTable.Size.middle);
            // Both icons are the same because the property type does not change, only its value.
            donateInfo.NextIcon = SpriteTable.GetBasePropertyIcon(type, SpriteTable.Size.middle);

            donateInfo.CurrentDisplay = baseValue.ToString("0.##");
            donateInfo.NextDisplay = nexValue.ToString("0.##");
        }

        /// <summary>
        /// Builds a tip showing the property icon text with the current truncated midpoint and the
        /// value after one growUp step.
        /// </summary>
        public override GameObject OnGetTips(StudentSourceInstance studentSource)
        {

            var currentRate = TextTable.GlobalTable.BasePropertyIconText(type);

            float baseValue = 0;

            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    baseValue = (int)((studentSource.PerceptivityAbilityRange.x + studentSource.PerceptivityAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Intelligence:
                    baseValue = (int)((studentSource.IntelligenceAbilityRange.x + studentSource.IntelligenceAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Memory:
                    baseValue = (int)((studentSource.MemoryAbilityRange.x + studentSource.MemoryAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Corporeity:
                    baseValue = (int)((studentSource.CorporeityAbilityRange.x + studentSource.CorporeityAbilityRange.y) / 2);
                    break;
            }


            // Appending an empty string turns the float into text that is then prefixed with the
            // icon text.
            var currentValue = baseValue + "";

            var nexValue = (int)(baseValue + growUp);


            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("key资基础属性Tips", "通过投资提升该生源点学生的入学基础能力\n<color=#248C00>{0}>>{1}</color>" , currentRate + currentValue , currentRate + nexValue));
        }

        /// <summary>
        /// Number of steps chosen in the quantity dialog; it is shared by the dialog callbacks,
        /// GenInfoText and OnDonate, and it lives on the config item rather than on any one dialog.
        /// </summary>
        public int count = 1;

        /// <summary>
        /// Bundles the source and the dialog widgets; it is a struct copied into each lambda, which
        /// is fine because its fields are references to the same objects.
        /// </summary>
        struct DataContex
        {
            public StudentSourceInstance tempStudentSources;
            public SchoolCurrencyGroupUI tempUICurrency;
            public QuantityBar tempUIBar;

            public TMPro.TextMeshProUGUI InfoMessage;
            public CommonButton applyButton;

        }

        /// <summary>
        /// Opens a confirm or cancel box with a quantity bar; confirming applies the investment for
        /// the current count and then shows a success message.
        /// </summary>
        public override void OnBeginDonate(StudentSourceInstance studentSource)
        {
           
            var title = nameI18n.GetText();

            var msg = GenInfoText(studentSource);


            // Resets the step count to one so a new dialog does not begin with the count left by
            // an earlier one.
            count = 1;

            // The costQuantity box variant is the one expected to contain the quantity bar and
            // currency display found below.
            var messageBox = CommonMessageBox.NewBox(title, msg, "removeIcon", new List<CommonButton.CommonButtonConfig>() {  CommonButton.NewConfirmConfigPositive(() =>
            {

                OnDonate(studentSource);

                CommonMessageBox. NewSoftMessageBoxV2(Framework.I18nMgr.GetText("投资成功"), Framework.I18nMgr.GetText("key投资基础属性成功", "感谢投资！学生的入学基础能力提升了"), SpriteTable.GetSprite("Icon_入学申请"));

            }), CommonButton.NewCancelConfig() }, true, null, "CommonMessageBox_costQuantity", true, true, 999f);


            // The widgets are looked up after the box is built; a missing bar or currency display
            // is skipped by the checks below.
            var contex = new DataContex();

            contex.tempUICurrency = messageBox.GetComponentInChildren<SchoolCurrencyGroupUI>();

#region data quantity
            contex.tempUIBar = messageBox.GetComponentInChildren<QuantityBar>();
            contex.tempStudentSources = studentSource;



            contex.InfoMessage = messageBox.InfoMessage;
            contex.applyButton = messageBox.ButtonRoot.GetComponentInChildren<CommonButton>();
            if (contex.tempUIBar)
            {
                // The bar starts at count and reports each change to OnValueChanged; its range is
                // asked for through GetMinMaxRange.
                contex.tempUIBar.SetData(count,i=> OnValueChanged(i, contex), () => GetMinMaxRange(contex));
            }
#endregion
            if (contex.tempUICurrency)
            {
                // The first shown price is the single-step cost, which matches a count of one.
                contex.tempUICurrency.SetData(GetCost(studentSource));
            }
        }

        /// <summary>
        /// Builds the confirmation text from the truncated midpoint and the value after count
        /// steps.
        /// </summary>
        private string GenInfoText(StudentSourceInstance studentSource)
        {
            var currentRate = TextTable.GlobalTable.BasePropertyIconText(type);
            float baseValue = 0;

            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    baseValue = (int)((studentSource.PerceptivityAbilityRange.x + studentSource.PerceptivityAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Intelligence:
                    baseValue = (int)((studentSource.IntelligenceAbilityRange.x + studentSource.IntelligenceAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Memory:
                    baseValue = (int)((studentSource.MemoryAbilityRange.x + studentSource.MemoryAbilityRange.y) / 2);
                    break;
                case BasePropertyType.Corporeity:
                    baseValue = (int)((studentSource.CorporeityAbilityRange.x + studentSource.CorporeityAbilityRange.y) / 2);
                    break;
            }




            var currentValue = baseValue + "";

            // Example: midpoint 12, growUp 2 and count 3 show 12>>18.
            var nexValue = (int)(baseValue + growUp * count);

            return Framework.I18nMgr.GetFormartText("key资基础属性", "是否要投资提升该生源点学生的入学基础能力?\n<color=#248C00>{0}>>{1}</color>", currentRate + currentValue, currentRate + nexValue);
        }

        /// <summary>
        /// The quantity bar always allows one to ten steps, whatever the context holds.
        /// </summary>
        private Vector2Int GetMinMaxRange(DataContex contex)
        {

            return new Vector2Int(1,10);
        }


        /// <summary>
        /// Stores the new step count, re-prices and re-renders the text, and enables confirm only
        /// when the school's currency packet contains the full cost.
        /// </summary>
        private void OnValueChanged(int i,DataContex contex)
        {
            count = i;
            var cost = GetCost(contex.tempStudentSources,i);
            contex.tempUICurrency.SetData(cost);
            contex.InfoMessage.text=GenInfoText(contex.tempStudentSources);
            contex.applyButton.interactable = SchoolModule.Instance.CurrencyPacket.Contains(cost);
        }

        /// <summary>
        /// Applies count steps: raises the source's added range, raises the property on each
        /// enrolled student and recruitable candidate from this source, then charges the price with
        /// stake scaled by count.
        /// </summary>
        public override void OnDonate(StudentSourceInstance modifySource)
        {
            // The cost is taken before the Added fields change, so it is priced from the ranges as
            // they stand before this purchase.
            var cost = GetCost(modifySource,count);
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    modifySource.PerceptivityAbilityRangeAdded += growUp * count;
                    break;
                case BasePropertyType.Intelligence:
                    modifySource.IntelligenceAbilityRangeAdded += growUp * count;
                    break;               
                case BasePropertyType.Memory:
                    modifySource.MemoryAbilityRangeAdded += growUp * count;
                    break;               
                case BasePropertyType.Corporeity:
                    modifySource.CorporeityAbilityRangeAdded += growUp * count;
                    break;
            }


            foreach (var characters in CharacterModule.Instance.StudentSubModule.studentList)
            {
                // The direct cast throws InvalidCastException if any listed character's Job is not
                // a Student.
                var character = (Student)characters.Job;
                if (character.studentSource == modifySource)
                {
                    character.CharacterEntity.ModifyBaseProperty(growUp * count, type);
                }
            }


            foreach (var recruitable in CharacterModule.Instance.StudentRecruitSubModule.RecruitableStudentList)
            {
                if (((Student)recruitable.Character.Job).studentSource == modifySource)
                {
                    float tempvalue = 0;
                    float newQualityBonus = 0;
                    // The quality bonus and the value passed by ref are not read after the call.
                    recruitable.Character.ModifyBaseProperty(growUp * count, type,ref newQualityBonus, ref tempvalue);
                }
            }

            // Stake grows linearly with steps. Example: stake 0.01 and count 3 record 0.03.
            modifySource.PlayerInvest(cost, stake*count);
            onDonate?.Invoke();
            modifySource.onDataChanged?.Invoke();
        }
    }

    /// <summary>
    /// Investment that changes a source's target major; the major is chosen in a panel and the
    /// price depends on the current major's difficulty.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public class MajorModifyer : StudentSourceInvestItem
    {
        public CurrencyPacket baseCurrency;
        public AnimationCurve MoneyByPerpertyValue;
        public AnimationCurve contributionByPerpertyValue;
        public AnimationCurve PTAPByPerpertyValue;
        /// <summary>
        /// Price captured by SelectMajor and read by OnDonate, so SelectMajor must run before
        /// OnDonate for the charge to be set.
        /// </summary>
        CurrencyPacket cost;
        /// <summary>
        /// Looks up the major whose id is the current target major's id plus 100; if none is found,
        /// both sides of the tip are empty.
        /// </summary>
        public override GameObject OnGetTips(StudentSourceInstance studentSource)
        {
            var currentMajorItem = FrameworkNs.Module<TargetMajorModule>.Instance.GetTargetMajor(studentSource.targetMajor.id+100);

            string currentRate = "";
            string nextRate = "";

            if (currentMajorItem!=null)
            {
                // One emoji style tag per difficulty point. Example: difficulty 3 appends three
                // tags.
                for (int i = 0; i < studentSource.targetMajor.difficulty; i++)
                {
                    currentRate += "<style=Emoji>36</style>";
                }

                for (int i = 0; i < currentMajorItem.difficulty; i++)
                {
                    nextRate += "<style=Emoji>36</style>";
                }
            }

            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("key投资志愿Tips", "通过投资改变生源点的目标志愿\n<color=#248C00>{0}>>{1}</color>", currentRate, nextRate));
        }
        /// <summary>
        /// Nothing is charged here; the charge happens in OnDonate, which SelectMajor calls.
        /// </summary>
        public override void OnBeginDonate(StudentSourceInstance studentSource)
        {
            //打开选择面板
            var data = Zennerix.ObjectTable.GetUIDataInstanceComponment<TargetMajorSelectPanel>("TargetMajorSelectPanel", UILayer.TopUI, null);
            data.SetData(this, studentSource);

            UI_Main.Instance.PushState(data);

        }
        /// <summary>
        /// Gold and PTAPoint are always scaled by their curves at the current difficulty, while
        /// each contribution is charged only if the major's final requirement in the matching
        /// category is non-zero.
        /// </summary>
        public override CurrencyPacket GetCost(StudentSourceInstance modifySource)
        {
            // At difficulty 6 or above the price is an empty packet.
            if(modifySource.targetMajor.difficulty>= 6)
            {
                return new CurrencyPacket();
            }

            var baseValue = modifySource.targetMajor.difficulty;

            CurrencyPacket newOne = baseCurrency;
            newOne.Gold = Mathf.CeilToInt(baseCurrency.Gold * MoneyByPerpertyValue.Evaluate(baseValue));
            newOne.IntelligenceContribution = 0;
            newOne.PerceptivityContribution = 0;
            newOne.CorporeityContribution = 0;
            newOne.MemoryContribution = 0;

            // Category to contribution mapping: Science to Intelligence, Arts to Perceptivity,
            // Sports to Corporeity, Culture to Memory. Example: a requirement with only Science
            // and Sports non-zero charges only Intelligence and Corporeity contributions.
            if (modifySource.targetMajor.Finalrequirement.Science != 0)
            {
                newOne.IntelligenceContribution = Mathf.CeilToInt(baseCurrency.IntelligenceContribution * contributionByPerpertyValue.Evaluate(baseValue));
            }
            if (modifySource.targetMajor.Finalrequirement.Arts != 0)
            {
                newOne.PerceptivityContribution = Mathf.CeilToInt(baseCurrency.PerceptivityContribution * contributionByPerpertyValue.Evaluate(baseValue));
            }
            if (modifySource.targetMajor.Finalrequirement.Sports != 0)
            {
                newOne.CorporeityContribution = Mathf.CeilToInt(baseCurrency.CorporeityContribution * contributionByPerpertyValue.Evaluate(baseValue));
            }
            if (modifySource.targetMajor.Finalrequirement.Culture != 0)
            {
                newOne.MemoryContribution = Mathf.CeilToInt(baseCurrency.MemoryContribution * contributionByPerpertyValue.Evaluate(baseValue));
            }

            newOne.PTAPoint = Mathf.CeilToInt(baseCurrency.PTAPoint * PTAPByPerpertyValue.Evaluate(baseValue));

            return newOne;
        }

        /// <summary>
        /// Applies a chosen major: caches the price, sets the major on the source, retargets
        /// recruitable candidates from this source, asks the student module to recheck majors, then
        /// charges. A null major leaves the source's major as it is while the remaining steps still
        /// run.
        /// </summary>
        public void SelectMajor(TargetMajorItem major, StudentSourceInstance modifySource)
        {
            // Priced before SetMajor so the charge follows the old major's difficulty rather than
            // the new one's.
            cost = GetCost(modifySource);

            if (major != null)
            {
                modifySource.SetMajor(major);
            }

            foreach (var recruitable in CharacterModule.Instance.StudentRecruitSubModule.RecruitableStudentList)
            {

                var character = (Student)recruitable.Character.Job;

                if (character.studentSource == modifySource)
                {
                    character.TargetMajor = modifySource.targetMajor;
                }

            }

            // Enrolled students are not edited in the loop above; this call is what the student
            // module receives after the change.
            CharacterModule.Instance.StudentSubModule.CheckMajorChanged(null);


            OnDonate(modifySource);
        }

        /// <summary>
        /// Uses the cached price instead of GetCost, because by now the source already holds the
        /// new major and GetCost would price from it.
        /// </summary>
        public override void OnDonate(StudentSourceInstance modifySource)
        {
            modifySource.PlayerInvest(cost, stake);
            onDonate?.Invoke();
            modifySource.onDataChanged?.Invoke();
        }

        /// <summary>
        /// Allows donating only when the same id-plus-100 lookup finds a major, and fills the
        /// current and next difficulty as emoji strings.
        /// </summary>
        protected override void GetDontateInfo(StudentSourceInstance studentSource, DonateInfo donateInfo)
        {
            var currentMajorItem = FrameworkNs.Module<TargetMajorModule>.Instance.GetTargetMajor(studentSource.targetMajor.id+ 100);
            donateInfo.CanDonate = (currentMajorItem != null);

            if (currentMajorItem != null)
            {
                string currentRate = "";
                for (int i = 0; i < studentSource.targetMajor.difficulty; i++)
                {
                    currentRate += "<style=Emoji>36</style>";
                }
                donateInfo.CurrentDisplay = currentRate;

                currentRate = "";
                for (int i = 0; i < currentMajorItem.difficulty; i++)
                {
                    currentRate += "<style=Emoji>36</style>";
                }
                donateInfo.NextDisplay = currentRate;
            }

        }
    }

    /// <summary>
    /// Investment that raises a source's family circumstance by one level, priced by a curve on the
    /// current level.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public class FamilyModifyer : StudentSourceInvestItem
    {
        public CurrencyPacket baseCurrency;
        public AnimationCurve MoneyByPerpertyValue;

        public override GameObject OnGetTips(StudentSourceInstance studentSource)
        {
            // Levels with a numeric value of 4 or more get a fixed message and no further tip.
            if ((int)studentSource.familyCircumstance.type >= 4)
            {
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("该地区家境已无法提升"));
            }
            var currentRate = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
            var nextRate = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type + 1);

            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("key投资家境Tips", "通过投资帮助该生源点改善家境\n<color=#248C00>{0}>>{1}</color>", currentRate, nextRate));
        }

        /// <summary>
        /// Opens a plain confirm or cancel box with no quantity bar; confirming applies one level
        /// and shows a success message.
        /// </summary>
        public override void OnBeginDonate(StudentSourceInstance studentSource)
        {

            var currentMajorItem = FrameworkNs.Module<TargetMajorModule>.Instance.GetTargetMajor(studentSource.targetMajor.id+ 100);

            var title = nameI18n.GetText();

            var currentRate = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
            var nextRate = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type + 1);

            var msg = Framework.I18nMgr.GetFormartText("key投资家境", "是否要帮助该生源点改善家境？\n<color=#248C00>{0}>>{1}</color>", currentRate, nextRate);

            var messageBox = CommonMessageBox.NewBox(title, msg, "removeIcon", new List<CommonButton.CommonButtonConfig>() {  CommonButton.NewConfirmConfigPositive(() =>
            {
                OnDonate(studentSource);
                CommonMessageBox. NewSoftMessageBoxV2(Framework.I18nMgr.GetText("投资成功"), Framework.I18nMgr.GetText("key投资家境成功", "感谢出资！生源点的<color=#248C00>家境</color>提高了"), SpriteTable.GetSprite("Icon_入学申请"));
            }), CommonButton.NewCancelConfig() }, true, null, "CommonMessageBox_cost", true, true, 999f);

            var tempUICurrency = messageBox.GetComponentInChildren<SchoolCurrencyGroupUI>();
            if (tempUICurrency)
            {
                tempUICurrency.SetData(GetCost(studentSource));
            }
        }

        /// <summary>
        /// Below the cap, Gold is taken straight from the curve at the current level rather than
        /// multiplying baseCurrency.Gold; other fields keep baseCurrency's values. At the cap the
        /// price is an empty packet.
        /// </summary>
        public override CurrencyPacket GetCost(StudentSourceInstance modifySource)
        {
            if ((int)modifySource.familyCircumstance.type >= 4)
            {
                return new CurrencyPacket();
            }

            CurrencyPacket newOne = baseCurrency;
            float baseValue = (int)modifySource.familyDetail.type;
            // The int cast truncates. Example: a curve value of 150.7 charges 150 gold.
            newOne.Gold = (int)MoneyByPerpertyValue.Evaluate(baseValue);
            return newOne;
        }

        /// <summary>
        /// Below the cap, overrides the source's family level with the next one, refreshes its
        /// fees, copies the new level to enrolled students and candidates from this source, then
        /// charges. At the cap nothing is changed or charged and no callbacks run.
        /// </summary>
        public override void OnDonate(StudentSourceInstance modifySource)
        {
            // Priced before the override is set, so the charge uses the level the source had
            // before this purchase.
            var cost = GetCost(modifySource);
            var newValue = (int)modifySource.familyCircumstance.type;

            if (newValue < 4)
            {
                // The flag and the override type are set together before RefreshDailyFee runs.
                modifySource.useoverwrideFamilyDetail = true;
                modifySource.overwrideFamilyCircumstancesType = (FamilyCircumstancesType)(newValue + 1);

                //更新家庭日常开销相关
                modifySource.RefreshDailyFee();


                foreach (var characters in CharacterModule.Instance.StudentSubModule.studentList)
                {
                    var character = (Student)characters.Job;

                    if (character.studentSource == modifySource)
                    {
                        characters.CharacterInfo.FamilyCircumstancesType = modifySource.overwrideFamilyCircumstancesType;
                    }
                }


                foreach (var recruitable in CharacterModule.Instance.StudentRecruitSubModule.RecruitableStudentList)
                {

                    if (((Student)recruitable.Character.Job).studentSource == modifySource)
                    {
                        recruitable.Character.FamilyCircumstancesType = modifySource.overwrideFamilyCircumstancesType;
                    }


                }

                modifySource.PlayerInvest(cost, stake);
                onDonate?.Invoke();
                modifySource.onDataChanged?.Invoke();

            }
        }

        /// <summary>
        /// At the cap only CanDonate is set to false; the display fields and icons stay null.
        /// </summary>
        protected override void GetDontateInfo(StudentSourceInstance studentSource, DonateInfo donateInfo)
        {
            if ((int)studentSource.familyCircumstance.type >= 4)
            {
                donateInfo.CanDonate = false;
                return;
            }

            donateInfo.CanDonate = true;
            donateInfo.CurrentIcon = SpriteTable.GetFamilySprite((int)studentSource.familyDetail.type);
            donateInfo.NextIcon = SpriteTable.GetFamilySprite((int)studentSource.familyDetail.type + 1);
            donateInfo.CurrentDisplay = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type);
            donateInfo.NextDisplay = TextTable.familyCircumstancesTypeText(studentSource.familyDetail.type + 1);
        }
    }

    /// <summary>
    /// Plain data for one weekly investment option: a localized title, a time value and a stake
    /// change.
    /// </summary>
    [System.Serializable]
    [I18nText()]
    public class PlayerWeeklyInvestItem
    {
        public I18nText titleI18n;
        public int time;
        public float deltaStake;

    }


}
