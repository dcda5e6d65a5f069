/*
 * Summarises the school in a Unity panel: level icon and title, president name, year, play time,
 * loop speed and difficulty, headcounts, currency totals, an optional preorder badge, and a
 * ranking of the player's school against other schools. OnEnable draws once, then hooks
 * RefreshData to student and staff count changes, which OnDisable removes. Awake wires four
 * buttons that clear the UI state stack before opening another panel. RefreshData rebuilds the
 * mostly static fields and the ranking through RefreshExpRank, while Update rewrites money and the
 * currency totals on every frame.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    using System;
    using FrameworkNs;
    using ProjectSchoolNs.TimeNs;
    using ProjectSchoolNs.CharacterNs;
    using ProjectSchoolNs.InfluenceNs;
    using ProjectSchoolNs.OtherForcesNs;
    using ProjectSchoolNs.SchoolNs;
    using ProjectSchoolNs.UINs;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class DataTotalPanel:MonoBehaviour
    {
        public Image schoolLevelIcon;
        public Image schoolLevelBG;
        public TextMeshProUGUI Level;
        public TextMeshProUGUI PreName;
        public TextMeshProUGUI Years;

        public TextMeshProUGUI playTimeText;

        public TextMeshProUGUI gameloopSpeed;
        public TipsBlock gameloopSpeedTips;
        
        public TextMeshProUGUI GameDifficulty;

        public TextMeshProUGUI Money;
        public TextMeshProUGUI MemoryContribution;
        public TextMeshProUGUI IntelligenceContribution;
        public TextMeshProUGUI PerceptivityContribution;
        public TextMeshProUGUI CorporeityContribution;
        public TextMeshProUGUI PTAPoint;

        public TextMeshProUGUI StudentCount;
        public TextMeshProUGUI TeacherCount;
        public TextMeshProUGUI staffCount;

        public TextMeshProUGUI SchoolName;

        public SimpleContentUI BadgeUI;
        
        [SerializeField] private Button milestoneButton;
        [SerializeField] private Button studentButton;
        [SerializeField] private Button teacherButton;
        [SerializeField] private Button staffButton;

        
        [SerializeField] private SchoolRankElement schoolRankElementPrefab;

        [SerializeField] private Transform schoolRankElementRoot;

        /// <summary>
        /// Reused between refreshes; cleared and refilled on each ranking rebuild.
        /// </summary>
        private List<SchoolRankInfluence> schoolRankList=new List<SchoolRankInfluence>();
        private SimpleElementContainer<SchoolRankElement> schoolRankElements;

        /// <summary>
        /// Shader property IDs are cached once, so later lookups avoid hashing the property names.
        /// </summary>
        private static readonly int Color0 = Shader.PropertyToID("_Color0");
        private static readonly int Color1 = Shader.PropertyToID("_Color1");

        /// <summary>
        /// Draws before subscribing, so the panel is filled even if no count change arrives.
        /// </summary>
        public void OnEnable()
        {
            RefreshData();
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += RefreshData;
            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffCountChanged += RefreshData;
            // BadgeUI is optional; when set, it is shown only for preorder users, filled from the
            // first badge of the preorder reward, so that reward must hold at least one badge.
            if (BadgeUI!=null)
            {
                if (Module<ProjectSchoolNs.ChannelNs.ChannelGameplayModule>.Instance.IsPreorderUser)
                {
                    var badgeData= Module<ProjectSchoolNs.ChannelNs.ChannelGameplayModule>.Instance.PreOrderReward.Badges[0];
                    BadgeUI.gameObject.SetActive(true);
                    if (BadgeUI.Icon)
                    {
                        BadgeUI.Icon.sprite = badgeData.Icon;
                    }
                    
                    if (BadgeUI.tips)
                    {
                        // Tip rich text: the badge name on its own line in size 20 and a fixed
                        // colour, then the description.
                        BadgeUI.tips.OverrideTipsData = "<size=20><color=#148278>" + badgeData.BadgeName.GetText() + "</color></size>\n" + badgeData.BadgeDesc.GetText();
                    }

                    if (BadgeUI.Text)
                    {
                        BadgeUI.Text.text = badgeData.BadgeName.GetText();
                    }
                    
                }
                else
                {
                    BadgeUI.gameObject.SetActive(false);
                }
            }
        }

        public void OnDisable()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= RefreshData;
            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffCountChanged -= RefreshData;
        }

        /// <summary>
        /// Listeners are added once in Awake rather than OnEnable, so re-enabling the panel does
        /// not stack duplicate handlers.
        /// </summary>
        void Awake()
        {
            milestoneButton.onClick.AddListener(()=>
            {
                // All states are popped first, so the opened panel is not pushed on top of the
                // current stack.
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.uiMainPanel.OpenMileStonePanel();
            });

            studentButton.onClick.AddListener(()=>
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.studentPanel);
            });
            
            teacherButton.onClick.AddListener(()=>
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.staffPanel);
            });
            
            staffButton.onClick.AddListener(()=>
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.otherStaffPanel);
            });
        }

        private void RefreshData()
        {
            
            // The level table is indexed directly by the school level, for both the icon and the
            // title.
            schoolLevelIcon.sprite =
                ProjectSchoolNs.AssetNs.SpriteTable.GetSprite(
                    Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[Module<SchoolModule>.Instance.schoolLv].icon);
            schoolLevelBG.color=ColorPlatteUtil.GetSchoolLevelBgColor(Module<SchoolModule>.Instance.schoolLv);
            
            if (Level!=null)
            {
                var lv = Module<SchoolModule>.Instance.schoolLv;
                Level.text = Zennerix.ResourcesLoader.schoolLoopConfig.lvTable[lv].GetTitle();
            }

            var playTime = Module<TimeModule>.Instance.RunningGameTime;
            // The cast drops partial hours, and Minutes is the 0–59 remainder: 26 h 45 min of play
            // shows 26 hours and 45 minutes, not days.
            var playHour =(int)playTime.TotalHours;
            var playMinute = playTime.Minutes;
            PreName.text = Module<PresidentModule>.Instance.President.Name;
            // Takes a localisation key plus a fallback format, with the arguments filling its
            // placeholders.
            Years.text = Framework.I18nMgr.GetFormartText("年数:全称", "{0}年", Module<TimeModule>.Instance.TimePoint.Year);
            playTimeText.text = Framework.I18nMgr.GetFormartText("时长", "{0}小时{1}分钟", playHour.ToString(), playMinute.ToString());

            

            StudentCount.text = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count.ToString() ?? "";
            TeacherCount.text = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count.ToString() ?? "";
            staffCount.text = Module<CharacterModule>.Instance.OtherStaffSubModule.staffList.Count.ToString() ?? "";
            gameloopSpeed.text = TextTable.GetGameLoopSpeedTextShot(Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed);
            // The tip is built when requested, so it reads the loop speed at that moment; the
            // delegate is replaced on each refresh.
            gameloopSpeedTips.getTipsObject = () =>
            {
                return TipsUtility.GetTextTips(TextTable.GetGameLoopSpeedTextDes(Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed));
            };
            GameDifficulty.text = TextTable.GetGameDifficultyText(Module<GameModeModule>.Instance.GameDifficulty) ?? "";
            SchoolName.text = Module<SchoolModule>.Instance.SchoolName;
            RefreshExpRank();
        }
        
        /// <summary>
        /// Builds one entry for the player's school and one per other friendly school, sorts them
        /// by influence, numbers the ranks from 1 and fills one element per entry.
        /// </summary>
        private void RefreshExpRank()
        {
            // Created on first use from the prefab under the ranking root.
            schoolRankElements ??= new SimpleElementContainer<SchoolRankElement>(schoolRankElementPrefab, schoolRankElementRoot);
            using (var vile=schoolRankElements.InitVisibleElementByScope())
            {
                var icon = AssetNs.SpriteTable.GetSprite("I_icon_attraction_middle");
                schoolRankList.Clear();
                // The player's school is flagged true and scored from the score module's cache.
                schoolRankList.Add(new SchoolRankInfluence(Module<SchoolModule>.Instance.SchoolName,true,icon,Module<ProjectSchoolNs.SchoolScoreNs.SchoolScoreModule>.Instance.ScoreCache)
                {
                    SchoolLevel=Module<SchoolModule>.Instance.schoolLv,
                });
                foreach (var VARIABLE in Module<OtherForcesModule>.Instance.friendlySchoolList)
                {
                    // The current school instance is skipped so the player's school, already added
                    // above, is not listed twice.
                    if (VARIABLE != Module<OtherForcesModule>.Instance.currentSchoolInstance)
                    {
                        if (VARIABLE.visable)
                        {
                            schoolRankList.Add(new SchoolRankInfluence(VARIABLE.config.ForceNameI18n.GetText(),false,icon,VARIABLE.Score)
                            {
                                SchoolLevel=VARIABLE.schoolLv,
                                Icon=VARIABLE.config.Icon,
                            });
                        }
                        else
                        {
                            // Schools not yet met show a placeholder name in a fixed colour and an
                            // unknown icon, but still rank by their real score and level.
                            schoolRankList.Add(new SchoolRankInfluence("<color=#937848>"+Framework.I18nMgr.GetText("未相识的学校"),false,icon,VARIABLE.Score)
                            {
                                SchoolLevel=VARIABLE.schoolLv,
                                Icon=ProjectSchoolNs.AssetNs.SpriteTable.GetSprite("UnknowSchool")
                            });
                            
                        }
                        
                    }
                }

                // Sorts descending by influence, so scores 80, 120 and 95 become ranks 3, 1 and 2.
                schoolRankList.Sort((a, b) => b.Influence.CompareTo(a.Influence));
                for (int i = 0; i < schoolRankList.Count; i++)
                {
                    schoolRankList[i].Rank = i + 1;

                    vile.TakeOne(true).SetData(schoolRankList[i]);
                }

            }
        }

        /// <summary>
        /// Runs every frame so money and currency totals stay current without change events.
        /// </summary>
        void Update()
        {
          
            // The "0" format rounds the amount to a whole number after the currency sign.
            Money.text = "￥"+Module<SchoolModule>.Instance.money.ToString("0");
            MemoryContribution.text = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.CultureScore)
                .ToString("0");
            IntelligenceContribution.text = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.ScienceScore)
                .ToString("0");
            PerceptivityContribution.text =
                Module<SchoolModule>.Instance.GetCurrency(CurrencyType.ArtsScore).ToString("0");
            CorporeityContribution.text = Module<SchoolModule>.Instance.GetCurrency(CurrencyType.SportsScore)
                .ToString("0");
            PTAPoint.text =Module<SchoolModule>.Instance.GetCurrency(CurrencyType.PTAPoints).ToString("0");
        }
    }
}
