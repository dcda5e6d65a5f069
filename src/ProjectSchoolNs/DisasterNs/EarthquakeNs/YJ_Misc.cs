/*
 * Several small game systems share this file. EarthquakeModuleConfig is a tuning asset for
 * earthquakes. Dialogue assets are registered through DialogueCollector and loaded by
 * DialogueModule, which resolves a DalogueKey to one block by config id plus chapter and block
 * index. DataModule records each money change into a five-slot array of daily ledgers, each split
 * into groups by FinancialModuleConfig, and saves the whole array as JSON in the archive.
 * GameTimePlayableDirector advances a manual PlayableDirector only while game time runs.
 * ClassLessonPlan lays a class timetable out as one flat slot array that is sliced per day and
 * checked against other classes for teacher clashes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using UnityEngine.Networking;
using Debugger = UnityEngine.Debug;
using UnityEngine.UI;
using Helpers2;

namespace ProjectSchoolNs.DisasterNs.EarthquakeNs
{
    /// <summary>
    /// Earthquake tuning data stored as a ScriptableObject asset; apart from the random furniture
    /// pick, it only holds values for other code to read.
    /// </summary>
    [CreateAssetMenu(fileName = "EarthquakeModuleConfig", menuName = "DataTable/GamePlay/EarthquakeModuleConfig")]
    public class EarthquakeModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public float forecastTime = 30;
        [Tooltip("在一天中的什么时间段发生")]
        public Vector2 happenTimeRange;
        
        public ParticleSystem.MinMaxCurve IntervalBySchoolSmoothLv;
        public float panicChance = 0.1f;
        public float AlertsCoolDownTime = 1;
        public float indoorChance;
        public float buryChance = 0.5f;
        public ParticleSystem.MinMaxCurve MagnitudeBySchoolSmoothLv;
        public AnimationCurve DurationByMagnitude;
        public AnimationCurve MagnitudeCurve;
        [Tooltip("相机振幅")]
        public AnimationCurve ShakIntensityByMagnitude;
        public float ShakeSpeed;
        public float shakeSize;
        public ProjectSchoolNs.TagBuffNs.TagSelector Tag;

        public CharacterBehaviour.CharacterBehaviourGroupV2 takeRefugeBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 runBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 panicBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 endBehaviour;
        public EventCircle.EventCircleInstanceV2 buryStudent;
        public AnimationCurve damageByMagnitude;
        public float furnitureDamageFactor = 1.5f;
        public int outdoorFurnitureDamagePeriod = 10;
        public ProbabilityItem<WorldNs.Furniture>[] RandomBreakFurnitrues;
        [FMODUnity.EventRef]
        public string Audio_OnBuildFurniture;
        /// <summary>
        /// Hands the weighted RandomBreakFurnitrues array to ProbabilityTool, so each entry's
        /// chance of being picked comes from its ProbabilityItem weighting.
        /// </summary>
        public WorldNs.Furniture GetRandomBreakFurnitrue()
        {
            return ProbabilityTool.ProbabilityRandomGetElement(RandomBreakFurnitrues);
        }
        public float[] buildingEarthquakeDefence;
        /// <summary>
        /// Each entry pairs a distance with a factor. How entries are matched or blended is decided
        /// by the code that reads them.
        /// </summary>
        public Attenuation[] distanceAttenuation;
        public float furnitureShakepos;
        public float furnitureShakerot;
        /// <summary>
        /// Defaults to a range of 0.9 to 1.1, that is, within ten percent either way of 1.
        /// </summary>
        public Vector2 hpRandomRange = new Vector2(0.9f, 1.1f);
        public int rewardPerRefuge = 100;
        public AnimationCurve baseRewardByMagnitude;
        public Sprite rewardBoxPost;
        public EvaluationLevel[] evaluationLevels;
        [System.Serializable]
        public struct Attenuation
        {
            public float distance;
            public float factor;
        }

        [System.Serializable]
        [I18nText]
        public struct EvaluationLevel
        {
            public float minRefugeeRate;
            public float rewardFactor;
            public I18nText nameI18n;
            public I18nText descI18n;
        }
    }

}

namespace ProjectSchoolNs.DialogueNs
{
    /// <summary>
    /// DialogueModule.OnLoad turns DialogueConfigReferences into its asset container and then
    /// resolves DefaultDialogueConfig through that container, so the default id has to be among the
    /// listed references.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/System/DalogueCollector", fileName = "DalogueCollector")]
    public class DialogueCollector: ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig
    {
        /// <summary>
        /// 开局加载的所有对话
        /// </summary>
        public List<DialogueConfigReference> DialogueConfigReferences;
        
        [DialogueConfigSelecter]
        public long DefaultDialogueConfig;
    }
    /// <summary>
    /// The explicit interface members expose Id as the lookup key and AssetPath as the load path,
    /// which lets the generic AssetContainer map a dialogue id to its asset.
    /// </summary>
    [System.Serializable]
    public struct DialogueConfigReference : FrameworkNs.AssetNs.IAssetVirtualReference<long>
    {
        [DialogueConfigSelecter]
        public long Id;

        public string AssetPath;
        
        long FrameworkNs.AssetNs.IAssetVirtualReference<long>.Key => Id;
        string FrameworkNs.AssetNs.IAssetVirtualReference.VirtualPath => AssetPath;
    }

    [CreateAssetMenu(menuName = "DataTable/System/DalogueConfig", fileName = "DalogueConfig")]
    public class DialogueConfig: ScriptableObject
    {
        [FrameworkNs.UniqueId]
        public long Id;
        
        [I18nText(true)]
        public List<DialogueChapter> DialogueChapters;
        public TextAsset LinkTextFile;

        /// <summary>
        /// Stays null until dataDic is first read. After that the cached dictionary is returned, so
        /// later edits to DialogueChapters do not show up in it.
        /// </summary>
        private Dictionary<string, List<(float, DialogueBlock)>> _dataDic = null;

        /// <summary>
        /// Groups blocks by chapter name, each paired with its Probility. Chapters with the same
        /// name merge into one list: two chapters named "A" with 2 and 1 blocks give key "A" a list
        /// of 3. A chapter with a null block list still gets an empty entry.
        /// </summary>
        public Dictionary<string, List<(float, DialogueBlock)>> dataDic
        {
            get
            {
                if (_dataDic == null)
                {
                    _dataDic = new Dictionary<string, List<(float, DialogueBlock)>>();
                    if (DialogueChapters != null)
                    {
                        foreach (var dialogueChapter in DialogueChapters)
                        {
                            if (!_dataDic.ContainsKey(dialogueChapter.ChapterName))
                            {
                                _dataDic[dialogueChapter.ChapterName] = new List<(float, DialogueBlock)>();
                            }

                            if (dialogueChapter.DialogueBlocks != null)
                            {
                                foreach (var dialogueBlock in dialogueChapter.DialogueBlocks)
                                {
                                    _dataDic[dialogueChapter.ChapterName].Add((dialogueBlock.Probility, dialogueBlock));
                                }
                            }
                        }
                    }
                }

                return _dataDic;
            }
        }

        /// <summary>
        /// position.x selects the chapter and position.y the block within it. Null is returned when
        /// either index is at or past the end, for example x = 3 with three chapters.
        /// </summary>
        public DialogueBlock GetBlock(Vector2Int position)
        {
            if (DialogueChapters.Count > position.x && DialogueChapters[position.x].DialogueBlocks.Count > position.y)
            {
                return DialogueChapters[position.x].DialogueBlocks[position.y];
            }
            return null; 
        }
        /// <summary>
        /// Built-in balloon settings for this config: the balloon follows its target, lives 0.1 on
        /// an unscaled clock and draws on the TopUI layer. A block can carry its own
        /// OverrideBalloon.
        /// </summary>
        public BalloonItemConfig Balloon = new BalloonItemConfig()
        {
            Follow = true,
            LifeTime = 0.1f,
            UILayer = UINs.UILayer.TopUI,
            UseUnscaleTime = true,
        };
    }

    [System.Serializable]
    public class BalloonItemConfig
    {
        public string TypeName;
        public float LifeTime = 1f;
        public bool UseUnscaleTime;
        public bool Follow = true;
        
        public UINs.UILayer UILayer;
    }
    
    [System.Serializable]
    public class DialogueBlock
    {
        public float Probility;
        public string Actor;
        public I18nText DialogueI18n;
        [PostI18nText]
        public string GetDialogue()
        {
            return DialogueI18n.GetText();
        }
        
        [SerializeReference]
        public CharacterNs.AnimationNs.ICharacterAnimationClip AnimationClip;
        /// <summary>
        /// Yields the clip only when its runtime type is PlayCharacterAnimation, and null for any
        /// other clip type or a missing clip.
        /// </summary>
        public Zennerix.CharacterSystem.PlayCharacterAnimation? Animation
        {
            get
            {
                if(AnimationClip is Zennerix.CharacterSystem.PlayCharacterAnimation anim)
                    return anim;
                return null;
            }
        }

        public bool UseEmote;
        public Zennerix.CharacterSystem.Emote Emote;
        
        [SerializeReference]
        public BalloonItemConfig OverrideBalloon;
    }

    [System.Serializable]
    public class DialogueChapter
    {
        public string ChapterName;

        [I18nText(true)]
        public List<DialogueBlock> DialogueBlocks;

        public DialogueChapter()
        {
            DialogueBlocks =new List<DialogueBlock>();
        }

        public DialogueChapter(string chapterName)
        {
            ChapterName = chapterName;
            DialogueBlocks = new List<DialogueBlock>();
        }
    }

    [System.Serializable]
    public struct DalogueKey
    {
        [FrameworkNs.UniqueId]
        public long Id;
        public Vector2Int position;

        /// <summary>
        /// Looks the block up again through the DialogueModule singleton on every access. It is
        /// null when the id is not in the container or the position is out of range.
        /// </summary>
        public DialogueBlock block => FrameworkNs.Module<DialogueModule>.Instance.GetDalogueByKey(this);
    }

    public class DialogueConfigSelecterAttribute : Attribute
    {
        public int height;
    }
}

namespace ProjectSchoolNs.DialogueNs
{
    public class DialogueModule : FrameworkNs.Module<DialogueModule>
    {
        FrameworkNs.AssetNs.AssetContainer<long, DialogueConfig, DialogueConfigReference> dialogAssetContainer;
        public FrameworkNs.AssetNs.AssetContainer<long, DialogueConfig, DialogueConfigReference> DialogAssetContainer => dialogAssetContainer;
        
        DialogueConfig defaultDialogueConfig;
        public DialogueConfig DefaultDialogueConfig => defaultDialogueConfig;

        /// <summary>
        /// TryGetAsset guards against unknown ids, and GetBlock then handles indexes past the end.
        /// Either case yields null rather than a block.
        /// </summary>
        public DialogueBlock GetDalogueByKey(DalogueKey key)
        {
            return dialogAssetContainer.TryGetAsset(key.Id, out var config) ? config.GetBlock(key.position) : null;
        }

        /// <summary>
        /// The container has to be built from the collector's references before the default config
        /// can be fetched from it, which fixes the order of these steps.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            var cfg = GetConfig<DialogueCollector>();
            dialogAssetContainer = new(cfg.DialogueConfigReferences, FrameworkNs.Framework.AssetMgr.AssetLoader);
            defaultDialogueConfig = dialogAssetContainer.GetAsset(cfg.DefaultDialogueConfig);
        }

        /// <summary>
        /// Unlike GetDalogueByKey, this goes straight to GetAsset with no TryGetAsset check, so an
        /// unknown id gets whatever GetAsset does for a miss.
        /// </summary>
        public DialogueConfig GetDalogueData(long id)
        {
            return dialogAssetContainer.GetAsset(id);
        }
    }
}

namespace ProjectSchoolNs.DataNs
{
    using FrameworkNs;
    using FrameworkNs.ArchiveNs;
    using ProjectSchoolNs.CharacterNs;
    using ProjectSchoolNs.OrganizationalNs;
    using ProjectSchoolNs.SchoolNs;
    using ProjectSchoolNs.TimeNs;
    using ProjectSchoolNs.UINs;
    using ProjectSchoolNs.UtilitiesNs;
    using ProjectSchoolNs.WorldNs;
    using UnityEngine;
    using System.Linq;
    /// <summary>
    /// OnStart subscribes to TimeModule events and RefreshToday reads TimeModule.Instance.Day, so
    /// this module is declared to come after TimeModule.
    /// </summary>
    [After(new[] { typeof(TimeNs.TimeModule) })]
    public class DataModule : Module<DataModule>, IArchiveableModule
    {
        /// <summary>
        /// 只保留最近5天的数据
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public const int historyLength = 5;
        
        // Keyed by each group's raw nameI18n.Value. FinancialGroupData's key setter resolves
        // through this dictionary, so it must be filled before saved ledgers are deserialized.
        public readonly Dictionary<string, FinancialGroupType> groupTypeDict = new();
        // Gives the display name used by AddMoney when no user is passed. OnStart adds an entry
        // for any MoneyUseType that the config leaves out.
        readonly Dictionary<MoneyUseType, FinancialItemType> itemTypeDict = new();
        /// <summary>
        /// MoneyUseType对应分类的索引
        /// </summary>
        public readonly Dictionary<MoneyUseType, int> itemToGroupIndex = new();

        // Points at one element of weekHistory, not a copy; RefreshToday re-points it.
        public FinancialDailyHistory today;

        /// <summary>
        /// 一周的总账本
        /// </summary>
        public FinancialDailyHistory[] weekHistory { get; private set; }
        public FinancialModuleConfig config { get; private set; }

        // If a MoneyUseType appears under two groups, the later group overwrites the earlier
        // mapping. Every value of EnumUtil<MoneyUseType>.values ends up with a group index, which
        // lets AddMoney index itemToGroupIndex without a missing key.
        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnDayChanged.AddListener(OnDayChanged);
            Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
            config = GetConfig<FinancialModuleConfig>();
            for (int i = 0;i<config.groupTypes.Length; i++)
            {
                var jonType = config.groupTypes[i];
                groupTypeDict[jonType.key] = jonType;
                foreach (var itemType in jonType.itemTypes)
                {
                    itemToGroupIndex[itemType.type]= i;
                    itemTypeDict[itemType.type] = itemType;
                }
            }

            // Types missing from the config are logged and put in the last group
            // (otherGroupIndex), named after the enum value's ToString().
            foreach (var value in EnumUtil<MoneyUseType>.values)
            {
                if (!itemToGroupIndex.ContainsKey(value))
                {
                    Debug.LogError($"{value}没有分类");
                    itemToGroupIndex[value]=config.otherGroupIndex;
                    itemTypeDict[value] = new FinancialItemType()
                    {
                        nameI18n = new I18nText() { Value = value.ToString() },
                        type = value

                    };
                }
            }
            //初始化五天
            weekHistory = new FinancialDailyHistory[historyLength];
            // Each ledger gets one FinancialGroupData per group type in config order, matching
            // itemToGroupIndex, with day set to its slot index 0 to 4.
            for (int i = 0;i<weekHistory.Length; i++)
            {
                weekHistory[i]=new FinancialDailyHistory()
                {
                    day = i,
                    data = config.groupTypes.ConvertTo(groupType => new FinancialGroupData(groupType)),
                };
            }

            RefreshToday();

        }

    // Calls with a count of 0, or made before today is set, are ignored. Positive counts add to
    // totalIn and negative ones to totalOut, so totalOut holds a negative sum. Example: +200 then
    // -50 gives totalIn 200, totalOut -50 and netChange 150.
    public void AddMoney(int count, MoneyUseType useType, I_FinancialUser user)
        {
            if (count == 0)
            {
                return;
            }
            if (today == null)
            {
                return;
            }

            var organizationModePanel = UI_BuildMode_OrganizationModePanel.instance;

            // While the organization panel is editing a current organization, Recycle and
            // Furniture money is booked as Facility under that organization's own line item.
            if (organizationModePanel  && organizationModePanel.isEditing && toFacility.Contains(useType) && organizationModePanel.curOrganization)
            {
                useType = MoneyUseType.Facility;
                user = UI_BuildMode_OrganizationModePanel.instance.curOrganization;
            }
            
            // The line item name is the user's financial name when there is a user, otherwise the
            // item type's translated name. Users with the same name add into the same entry.
            string key;
            if (user != null)
            {
                key = user.GetFinancialName();
            }
            else
            {
                key = itemTypeDict[useType].nameI18n.GetText();
            }
            today.data[itemToGroupIndex[useType]].Add(key, count);

            if (today != null)
            {
                if (count > 0)
                {
                    today.totalIn += count;
                }
                else
                {
                    today.totalOut += count;
                }
            }
        }
        readonly HashSet<MoneyUseType> toFacility = new HashSet<MoneyUseType>()
        {
            MoneyUseType.Recycle,MoneyUseType.Furniture,
        };

        // The day is capped at the last slot. Days 0 to 3 use their own ledger, while day 4 and
        // later all share slot 4: day 7 gives Min(4, 7) = 4. totalMoney is a snapshot of the
        // school's money, or 0 when SchoolModule has no instance.
        public void RefreshToday()
        {
            var x = Module<TimeModule>.Instance.Day;
            x = Mathf.Min(weekHistory.Length - 1, x);
            today = weekHistory.TryGet(x);
            today.totalMoney = Module<SchoolModule>.Instance?.money ?? 0;
        }

        // Refresh comes before Clear so that the new day's slot is the one emptied. From day 4
        // onward this clears the shared slot 4 each day.
        private void OnDayChanged(int pre, int cur)
        {
            RefreshToday();
            today.Clear();
        }
        // Refreshes first so the message reports netChange from the ledger for the day now ending.
        void OnGameDayEnd(int day) 
        {
            RefreshToday();
            if (today != null)
            {
                CommonMessageBox.NewSoftMessageBoxV2(
                    FrameworkNs.Framework.I18nMgr.GetText("Key账单", "账单"),
                    FrameworkNs.Framework.I18nMgr.GetFormartText("今日账单已生成",
                        "今日账单已生成：{0}", today.netChange),
                    AssetNs.SpriteTable.GetSprite("Message_ExclamationMark"),
                    OpenToDay,
                    null,
                    5f,
                    true
                );

            }
        }

        void OpenToDay()
        {
            Debug.LogError("TODO:要通过点击进入财务界面看当日的数据");
        }

        // Removes the same two handlers OnStart added, before the base stop runs.
        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnDayChanged.RemoveListener(OnDayChanged);
            Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
            base.OnStop();
        }

        // The entire weekHistory array is stored as one JSON string in this field.
        [Serializable]
        [ArchiveDataIdentity("Data")]
        public class DataArchiveData : ArchiveData
        {
            public string serializedData;
        }

        // Keeps the freshly built ledgers when the archive is new, holds no data, or deserializes
        // to anything but exactly historyLength entries. A loaded array replaces weekHistory
        // outright, so today must then be re-pointed.
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            
            var archiveData = archiveContext.GetData<DataArchiveData>();
            if (string.IsNullOrWhiteSpace(archiveData?.serializedData))
            {
                return;
            }
            var history = Newtonsoft.Json.JsonConvert.DeserializeObject<FinancialDailyHistory[]>(archiveData.serializedData);
            if (history != null && history.Length == historyLength)
            {
                weekHistory = history;
                foreach (var d in weekHistory)
                {
                    // A group whose saved key no longer maps to a group in groupTypeDict
                    // deserializes with a null type. Such groups are dropped here so later code
                    // can rely on type being set.
                    if (d.data.Any(d => d.type == null))
                    {
                        var list = d.data.ToList();
                        list.RemoveAll(d=>d.type == null);
                        d.data = list.ToArray();
                    }
                }

                RefreshToday();
            }
        }
        // FinancialDailyHistory serializes all its fields, while FinancialGroupData writes only
        // key and items, so group types are resolved again by key on load.
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<DataArchiveData>();
            archiveData.serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(weekHistory);
        }
        
        /// <summary>
        /// 今天的现金流
        /// </summary>
        /// <returns>名目流,正现金流,负现金流</returns>
        public (int cashFlow, int balance, int expense) GetCashFlow()
        {
            int balance = 0;
            int expense = 0;

            foreach (var student in Module<CharacterModule>.Instance.StudentSubModule.studentList)
            {
                var job = student.Job as Student;
                balance += job.fee;
            }
            
            foreach (var characterEntity in Module<CharacterModule>.Instance.StaffSubModule.allStaffList)
            {
                var job = characterEntity.Job as Staff;
                //打工薪资
                expense -= Module<CharacterModule>.Instance.StaffSubModule.GetSalary(job);
            }

            foreach (var mapFacility in Module<MapModule>.Instance.FacilitySubModule.MapFacilities.Values)
            {
                expense -= mapFacility.maintenanceCost;
            }

            foreach (var org in Module<OrganizationModule>.Instance.OrganizationDict.Values)
            {
                if (org is Organization organization && organization.TryGetModule<Zennerix.OrganizationSystem.BusinessStatusWidget>(out var bussniess) && bussniess.IsWork)
                {
                    // Only working businesses count. Yesterday's income is used when it is above
                    // 0, otherwise DailyIncome is used as the estimate.
                    var eantity = bussniess.YesterdayIncome > 0 ? bussniess.YesterdayIncome : bussniess.DailyIncome;
                    balance += eantity;
                }
            }

            return (balance + expense, balance, expense);
        }
    }
}

namespace ProjectSchoolNs.DataNs
{
    using ProjectSchoolNs.SchoolNs;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using FrameworkNs;
    using FrameworkNs.UtilitiesNs;

    /// <summary>
    /// Field-based serialization writes day, the totals and data but not netChange, which is
    /// recomputed from totalIn and totalOut.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class FinancialDailyHistory
    {
        public int day;
        public int totalMoney;
        public int totalIn;
        public int totalOut;
        public FinancialGroupData[] data;

        public int netChange => totalIn + totalOut;

        /// <summary>
        /// Resets the totals and every group's entries but keeps day, totalMoney and the group
        /// array itself.
        /// </summary>
        public void Clear()
        {
            totalIn= 0;
            totalOut = 0;
            foreach (var d in data)
            {
                d.Clear();
            }
        }
    }

    /// <summary>
    /// Only key and items are serialized. On load, setting key looks up type in
    /// DataModule.groupTypeDict, so that module must already be started.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FinancialGroupData
    {
        public FinancialGroupType type { get; private set; }
        [JsonProperty]
        public string key
        {
            get=> type.key;
            // When groupTypeDict has no group for the saved key, type ends up null, and
            // DataModule.OnLoadArchive removes such groups.
            set => type = Module<DataModule>.Instance.groupTypeDict.TryGet(value);
        }

        /// <summary>
        /// 大类下存储支出的名目
        /// </summary>
        [JsonProperty]
        public readonly Dictionary<string, int> items = new();

        private FinancialGroupData() { }

        public FinancialGroupData(FinancialGroupType type)
        {
            this.type = type;
        }

        public void Add(string name, int count)
        {
            items.AddValue(name, count);
        }

        public void Clear()
        {
            items.Clear();
        }
    }

    [CreateAssetMenu(menuName ="DataTable/System/FinancialModuleConfig")]
    public class FinancialModuleConfig:ScriptableObject,FrameworkNs.ConfigNs.IConfig
    {
        public FinancialGroupType[] groupTypes;

        /// <summary>
        /// 现金流的分类
        /// </summary>
        public FinancialGroupType cashFlowGroup => groupTypes[0
            ];
        public int otherGroupIndex=>groupTypes.Length - 1;
    }

    [System.Serializable]
    [I18nText]
    public class FinancialGroupType
    {
        public I18nText nameI18n;
        /// <summary>
        /// Uses the raw Value instead of GetText(), so the key does not change with the display
        /// language. It is what save files store.
        /// </summary>
        public string key => nameI18n.Value;

        /// <summary>
        /// 不允许右键查看明细
        /// </summary>
        public bool hideChildren;
        public FinancialItemType[] itemTypes;
    }

    [System.Serializable]
    [I18nText]
    public class FinancialItemType
    {
        public MoneyUseType type;
        /// <summary>
        /// 如果允许玩家自定义
        /// </summary>
        public bool dynamicChildren;
        public I18nText nameI18n;
    }
}

namespace ProjectSchoolNs.CutSceneNs
{
    using UnityEngine.Playables;
    using System.Collections.Generic;
    using UnityEngine;
    using ProjectSchoolNs.TimeNs;
    using FrameworkNs;
    /// <summary>
    /// Only Reset assigns playableDirector and sets Manual update mode, so the director is driven
    /// solely by Update below.
    /// </summary>
    [RequireComponent(typeof(PlayableDirector))]
    public class GameTimePlayableDirector : MonoBehaviour
    {
        [SerializeField]
        PlayableDirector playableDirector;
        public PlayableDirector PlayableDirector { get { return playableDirector; } }
        private void Reset()
        {
            playableDirector = GetComponent<PlayableDirector>();
            playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
        }

        /// <summary>
        /// Time moves only while the director is playing and game time is not paused. It advances
        /// by the scaled Time.deltaTime and is then evaluated by hand. With wrap mode None,
        /// playback stops once time reaches duration.
        /// </summary>
        private void Update()
        {
            if (playableDirector.state != PlayState.Playing) return;
            if (Module<TimeModule>.Instance.IsTimePause) return;
            playableDirector.time += Time.deltaTime;
            playableDirector.Evaluate();
            if (playableDirector.extrapolationMode == DirectorWrapMode.None && playableDirector.time >= playableDirector.duration)
                playableDirector.Stop();
        }


    }
}

namespace ProjectSchoolNs.CourseNs
{
    using System;
    using System.Collections.Generic;
    using Zennerix.CharacterSystem;
    using ProjectSchoolNs.OrganizationalNs;
    using FrameworkNs;
    /// <summary>
    /// Slots are stored flat, day-major: slot index = day × 6 + slot in day. Days 0 to 4 inclusive
    /// (MaxDayNumber) give 5 × 6 = 30 slots, which matches MaxSlotCount.
    /// </summary>
    public class ClassLessonPlan
    {
        private ClassCourseState courseState;

        public const int LessonSlotCountInOneDay = 6;
        public const int NomalLessonSlotCountInOneDay = 4;
        public const int MaxDayNumber = 4;
        public const int MaxSlotCount = 30;
        public const int MaxSlotCountInNormal = 20;

        // 班级
        private Class curClass;
        private LessonSlot[] lessonSlots;
        private ClassLessonPlanState classLessonPlanState;

        #region --获取数据相关--
        public ClassCourseState CourseState => courseState;

        public Class CurClass => curClass;

        public LessonSlot[] LessonSlots { get => lessonSlots; }

        public ClassLessonPlanState ClassLessonPlanState => classLessonPlanState;

        #endregion

        /// <summary>
        /// The array is sized for the full 30 slots and starts with every element null; the plan
        /// and course state keep a reference back to this object.
        /// </summary>
        public ClassLessonPlan(Class curClass)
        {
            this.curClass = curClass;
            courseState = new ClassCourseState(this);
            classLessonPlanState = new ClassLessonPlanState(this);
            //默认先按照最大的Slot计算
            lessonSlots = new LessonSlot[MaxSlotCount];
        }

        public void Release()
        {
            curClass = null;
            lessonSlots = null;
            courseState?.Release();
            courseState = null;
        }

        public static CategoryType[] CategoryTypes = new CategoryType[] { CategoryType.culture, CategoryType.science, CategoryType.arts, CategoryType.sports };

        
        #region --课表公共接口--
        /// <summary>
        /// 通过获取某天时间段，返回这个时间段的LessonSlot列表
        /// </summary>
        public Span<LessonSlot> GetLessonSlotsByDay(int day)
        {
            // Days outside 0..4 give an empty span. Day 2, for example, covers indexes 12 to 17.
            if (day < 0 || day > MaxDayNumber) return default;
             
            return lessonSlots.AsSpan(day * LessonSlotCountInOneDay, LessonSlotCountInOneDay);
        }

        /// <summary>
        /// 是否标记LessonPlan为脏且需要刷新
        /// </summary>
        public void SetDirty()
        {
            Module<LessonModule>.Instance.SetClassLessonPlanDirty(curClass);
        }
        #endregion

        /// <summary>
        /// Slots whose active layer is not set are ignored. Every set slot must be on layer 0 and
        /// hold the module's default course for its type. Matin is checked before Club, so a slot
        /// flagged as both is compared with DefaultMatin. A set slot that is neither type makes the
        /// plan non-default.
        /// </summary>
        public bool IsDefaut()
        {
            foreach (var slot in LessonSlots)
            {
                var activeLayer = slot.ActiveLayer;
                if (activeLayer.IsSet)
                {
                    if (activeLayer.LayerIndex != 0) return false;
                    if ((slot.SlotType & ClassLessonSlotMask.Matin) == ClassLessonSlotMask.Matin)
                    {
                        if (activeLayer.DesignatedCourse != Module<LessonModule>.Instance.DefaultMatin) return false;
                    }
                    else if ((slot.SlotType & ClassLessonSlotMask.Club) == ClassLessonSlotMask.Club)
                    {
                        if (activeLayer.DesignatedCourse != Module<LessonModule>.Instance.DefaultClub) return false;
                    }
                    else
                        return false;
                }
            }
            return true;
        }

        public void ResetPlan()
        {
            foreach (var slot in LessonSlots)
            {
                foreach (var layer in slot.Layers)
                {
                    if (layer.IsSet)
                        layer.SetDefault(true, true, true);
                }
            }
        }

        /// <summary>
        /// Only slots whose active layer names oldTeacher are changed. If newTeacher already
        /// teaches that slot number in any class, including this one, the slot is skipped unless
        /// force is set. With force, LessonModule.CleanSetTeacher runs on the layer before the
        /// teacher is assigned.
        /// </summary>
        public void ReplaceAll(CharacterEntity oldTeacher, CharacterEntity newTeacher, bool force)
        {
            foreach (var slot in LessonSlots)
            {
                var layer = slot.ActiveLayer;
                if (layer.DesignatedTeacher == oldTeacher)
                {
                    if (CheckTeacherConflict(newTeacher, layer))
                    {
                        if (!force)
                            continue;
                        Module<LessonModule>.Instance.CleanSetTeacher(layer, newTeacher);
                    }
                    layer.SetTeacher(newTeacher, true);
                }
            }
        }

        /// <summary>
        /// 检查一个老师是否和其他的班级在同时间安排中有冲突，如果有冲突则返回true
        /// </summary>
        /// <returns></returns>
        public static bool CheckTeacherConflict(CharacterEntity newTeacher, LessonSlot.Layer layer)
        {
            var allClass = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < allClass.Count; i++)
            {
                var curClass = allClass[i];
                var classLP = Module<LessonModule>.Instance.GetClassLessonPlanFromClass(curClass);
                //相同时间段是否有相同的老师安排课程
                if (classLP.LessonSlots[layer.LessonSlot.SlotNumber].ActiveLayer.GetTeacher() == newTeacher)
                    return true;
            }
            return false;
        }
    }
}
