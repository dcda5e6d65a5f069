/*
 * Drives the inspector panel for one student source instance. SetData binds the instance, fills
 * its text and icons, subscribes Refresh and RefreshRecruiting to the instance's events and builds
 * the commuting condition block and the teacher ability estimate rows. SetLevel rebuilds the
 * target, race, fee and tag displays. Update polls the instance every frame for progress, speed,
 * warnings and the current force's stake. The buttons open the subscribe or develop panels, pause
 * or resume recruiting, jump to the recruit panel, and cycle the map selection through visible
 * sources; OnDisable removes the event handlers that SetData added.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using static FrameworkNs.Framework;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine.EventSystems;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;

namespace ProjectSchoolNs
{
    public class StudentSourceInspector : UIPanelBase
    {
        public TextMeshProUGUI siteNameTMP;
        public TextMeshProUGUI descriptionNameTMP;
        
        public TextMeshProUGUI warningtext;

        public GameObject warning;
        
        public TipsBlock descriptiontips;

        public Image characterIcon;
        public Image areaIcon;

        public TargetSchoolMajorUIBlock targetBlock;
        public StudentRaceUIBlock raceBlock;
        public TextMeshProUGUI fee;
        public TextMeshProUGUI totalCount;
        public GameObject HasStakeRoot;
        public GameObject countAndSpeedRoot;
        public CommonButton knockDoorButton;
        public Button pauseButton;
        public Button resumeButton;

        public TextMeshProUGUI stateTMP;
        public TextMeshProUGUI speedText;
        public Image speedIcon;
        public TextMeshProUGUI progressText;
        public Image progressBar;
        
        public TextMeshProUGUI ButtonText;
        public TipsBlock FeeTipsBlock;
        public TipsBlock SpeedTipsBlock;
        public TipsBlock ShowStatisticsTips;

        public Transform goodTagContainer;
        public Transform badTagContainer;

        [SerializeField]
        private Button lastCharacter;
        [SerializeField]
        private Button nextCharacter;

        public Button recruitButton;
        public Slider stakeSlider;
        public TextMeshProUGUI stakeText;
        public Image stakeIcon;
        public Button investButton;
        public TipsBlock investTips;
        
        [SerializeField]
        private GameObject recommendTeacherAbilityGo;
        [SerializeField]
        private RectTransform recommendTeacherAbilityParent;
        [SerializeField]
        private SimpleContentUI recommendTeacherAbilityPrefab;
        /// <summary>
        /// Built lazily on the first SetData call and reused by every later call.
        /// </summary>
        SimpleElementContainer<SimpleContentUI> recommendTeacherAbilitys=null;

        public GameObject stakeRoot;
        public GameObject txtNull;
        public TipsBlock stakeTips;

        public SchoolCurrencyGroupUI price;
        
        public GameObject conditionRoot;
        public RectTransform conditionParent;
        
        public GameObject knockdoorParent;

        /// <summary>
        /// Stays null until SetData runs, so Update returns early before the first binding.
        /// </summary>
        StudentSourceInstance studentSource;

        /// <summary>
        /// Holds the opened develop panel; while that Unity object is alive, it converts to true
        /// and further invest clicks return early.
        /// </summary>
        StudentSourceDevelopPanel developPanel;
        /// <summary>
        /// Holds the opened subscribe panel and guards KnockDoor against opening a second one in
        /// the same way.
        /// </summary>
        StudentSourceSubscribePanel subscribePanel;

        public Button focusButton;

        /// <summary>
        /// The previous and next buttons are optional references, so they get listeners only when
        /// they are assigned.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            knockDoorButton.button.onClick.AddListener(KnockDoor);
            resumeButton.onClick.AddListener(Resume);
            pauseButton.onClick.AddListener(Puase);
            // The statistics tip is built on demand by GetTipsObject rather than set as fixed
            // text.
            ShowStatisticsTips.getTipsObject = GetTipsObject;
            
            investButton.onClick.AddListener(OnInvest);
            recruitButton.onClick.AddListener(OnRecruit);
            focusButton.onClick.AddListener(FocusOwner);
            if (lastCharacter)
            {
                lastCharacter.onClick.AddListener(ChangeLastCharacter);
            }

            if (nextCharacter)
            {
                nextCharacter.onClick.AddListener(ChangeNextCharacter);
            }
        }

        /// <summary>
        /// Shared by both cycling methods and cleared at the start of each call, so it only
        /// reflects the sources at the time of the click.
        /// </summary>
        List<StudentSourceInstance> sourcesList = new List<StudentSourceInstance>();
        

        /// <summary>
        /// Collects candidates in dictionary order: big map sources whose zone exists and is
        /// uncovered, plus outside sources whose component is active and enabled. It then steps one
        /// back with wraparound, for example from index 0 of 4 to index 3. If the current source is
        /// not in the list, IndexOf gives -1, which becomes -2 and wraps to the last entry.
        /// </summary>
        private void ChangeLastCharacter()
        {
            //这里的列表每次打开都会重置
            sourcesList.Clear();
            //获取列表
            foreach (var data in Module<StudentSourcesModule>.Instance.studentSourceInstanceDict)
            {
                if (data.Value.owner != null && data.Value.owner is BigMapStudentSource)
                {
                    // Skipping here also skips the outside-source check below, which could not
                    // match a big map owner anyway.
                    if ((data.Value.owner as BigMapStudentSource).zone == null)
                    {
                        continue;
                    }
                    if ((data.Value.owner as BigMapStudentSource).zone.uncovered)
                    {
                        sourcesList.Add(data.Value);
                    }
                }

                if (data.Value.owner != null && data.Value.owner is OutsideStudentSource && (data.Value.owner as OutsideStudentSource).isActiveAndEnabled)
                {
                    sourcesList.Add(data.Value);
                }


            }

            // An empty list would make the index arithmetic below point outside the list, so the
            // method returns.
            if (sourcesList.Count == 0)
            {
                return;
            }
            
            //找到当前生源点并获取新的index
            int index = sourcesList.IndexOf(studentSource);

            index--;
            if (index < 0)
            {
                index = sourcesList.Count - 1;
            }

            //获取生源点对象选中并移动视角
            using (new ObjectInspectorLockFocusScope())
            {
                var currentStudentSource = sourcesList[index];
                //这个判空不能去掉。因为destroyaftertime以后可能出发停止招生
                if (currentStudentSource.owner != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(currentStudentSource.owner);
                    currentStudentSource.owner.Focus();
                }
            }
            
        }
        /// <summary>
        /// Mirrors ChangeLastCharacter but steps forward. The last index wraps to 0, and a current
        /// source missing from the list gives -1 + 1, which selects the first entry.
        /// </summary>
        private void ChangeNextCharacter()
        {
            //这里的列表每次打开都会重置
            sourcesList.Clear();
            foreach (var data in Module<StudentSourcesModule>.Instance.studentSourceInstanceDict)
            {
                if (data.Value.owner != null && data.Value.owner is BigMapStudentSource)
                {
                    if ((data.Value.owner as BigMapStudentSource).zone == null)
                    {
                        continue;
                    }
                    if ((data.Value.owner as BigMapStudentSource).zone.uncovered)
                    {
                        sourcesList.Add(data.Value);
                    }
                }

                if (data.Value.owner != null && data.Value.owner is OutsideStudentSource && (data.Value.owner as OutsideStudentSource).isActiveAndEnabled)
                {
                    sourcesList.Add(data.Value);
                }

            }

            if (sourcesList.Count == 0)
            {
                return;
            }

            int index = sourcesList.IndexOf(studentSource);
            index++;
            if (index >= sourcesList.Count)
            {
                index = 0;
            }

            //获取生源点对象选中并移动视角
            using (new ObjectInspectorLockFocusScope())
            {
                var currentStudentSource = sourcesList[index];
                //这个判空不能去掉。因为destroyaftertime以后可能出发停止招生
                if (currentStudentSource.owner != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(currentStudentSource.owner);
                    currentStudentSource.owner.Focus();
                }
            }
        }
        /// <summary>
        /// Polls the bound instance every frame. The warning is hidden first and is only shown
        /// again in the non-recruiting branch when subscribing is not possible.
        /// </summary>
        void Update()
        {
            if(studentSource==null)
                return;
            
            warning.SetActive(false);
            investButton.gameObject.SetActive(studentSource.playerHasStake);
            recruitButton.gameObject.SetActive(studentSource.playerHasStake);
            countAndSpeedRoot.SetActive(studentSource.isRecruiting);
            if (studentSource.isRecruiting)
            {
                //进度条
                if (studentSource.isGeneratingFinished)
                {
                    // Once this week's generation is finished, the bar is shown as full instead of
                    // showing partial progress.
                    progressBar.fillAmount = 1;
                    if (progressText)
                    {
                        progressText.text=I18nMgr.GetText("本周无更多新生");
                    }
                }
                else
                {
                    progressBar.fillAmount = studentSource.progress;
                    if (progressText)
                    {
                        // A positive day count shows days and hours; otherwise only hours are
                        // shown, so 0 days and 5 hours shows the hours-only text.
                        var t = studentSource.NextTime();
                        int day = t.day;
                        int hour = t.hour;
                        if (day>0)
                            progressText.text = I18nMgr.GetFormartText("下次申请x天y时","下次申请：{0}天{1}小时",day,hour);
                        else
                            progressText.text = I18nMgr.GetFormartText("下次申请x时","下次申请：{0}小时",hour);
                    }
                }
                
                //速度
                if (speedText)
                {
                    // Speed text and icon come from the school's current satisfaction level, not
                    // from this source.
                    speedText.text = Module<SchoolModule>.Instance.curStudentSatisfactionLevel.studentRecruitSpeedText.GetText();
                }
                if (speedIcon)
                {
                    speedIcon.sprite = Module<SchoolModule>.Instance.curStudentSatisfactionLevel.speedIcon;
                }

                //当前总数
                totalCount.text=I18nMgr.GetFormartText("key生源点预计来人New","{0}<size=14>人/{1}周</size>",studentSource.playerTotalStudentCount,Module<GameLoopSpeedModule>.Instance.LoopWeek);
            }
            else
            {
                //按钮启用禁用——自动启用
                knockDoorButton.interactable=CheckCanSubscribe();
                //费用不足 缺少必要设施/家具 显示
                if (!studentSource.playerHasStake && !CheckCanSubscribe())
                {
                    warning.SetActive(true);
                }
                else
                {
                    warning.SetActive(false);
                }
            }

            //有投资
            if (studentSource.investors.TryGetValue(Module<OtherForcesModule>.Instance.currentForces.Id,out var investor))
            {
                
                stakeRoot.SetActive(true);
                txtNull.SetActive(false);
                var stake = investor.stake;
                stakeSlider.value = stake;
                // First throws if no level has maxStake above the stake, so stakeLevels must cover
                // every reachable stake. With maxStake values 0.3, 0.6 and 1.01, a stake of 0.45
                // picks the second level.
                var level=StudentSourceGlobalConfig.instance.stakeLevels.First(l => l.maxStake>stake);
                stakeText.text = $"{TextUtil.Percent(stake)}";
                stakeTips.OverrideTipsData = I18nMgr.GetFormartText("生源点好感度tips","生源点好感度\n当前好感度：<color=#DC5A5A>{0}</color>",level.textI18n.GetText());
                stakeIcon.sprite = SpriteTable.GetSprite(level.icon);
            }
            else
            {
                stakeRoot.SetActive(false);
                stakeSlider.value = 0;
                txtNull.SetActive(true);
            }
        }

        /// <summary>
        /// Removes the handlers so a hidden panel gets no instance callbacks; SetData adds them
        /// again on the next bind.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            
            if (studentSource != null)
            {
                studentSource.onDataChanged -= Refresh;
                studentSource.onStartWeek -= Refresh;
                studentSource.onLevelUp -= Refresh;
                studentSource.onRecruitingStateChange -= RefreshRecruiting;
            }
        }

        
        /// <summary>
        /// Refresh calls this method again on every data, week or level event, so each step here
        /// must be safe to repeat.
        /// </summary>
        public void SetData(StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            siteNameTMP.text = studentSource.config.siteNameI18n.GetText();
            descriptionNameTMP.text = studentSource.config.descriptionI18n.GetText();
            descriptiontips.OverrideTipsData = studentSource.config.descriptionI18n.GetText();
            characterIcon.sprite = studentSource.config.characterPost;
            areaIcon.sprite=studentSource.config.BGPost;

            // Removing each handler before adding it keeps exactly one subscription per event,
            // however often SetData runs.
            studentSource.onDataChanged -= Refresh;
            studentSource.onDataChanged += Refresh;
            studentSource.onStartWeek -= Refresh;
            studentSource.onStartWeek += Refresh;
            studentSource.onLevelUp -= Refresh;
            studentSource.onLevelUp += Refresh;
            studentSource.onRecruitingStateChange -= RefreshRecruiting;
            studentSource.onRecruitingStateChange += RefreshRecruiting;
            SetLevel(studentSource.level);

            // The price shows the initial investment needed for the player's initial stake, the
            // same amount CheckCanSubscribe tests with CanConsume.
            price.SetData(studentSource.GetInitialInvestment(this.studentSource.playerInitialInvestmentStake));

            // Old condition blocks are destroyed first. A new block is added only when the
            // commuting type has an entry, and the root follows that result.
            Helpers.DestroyAllChild(conditionParent);
            var hasCondition = Module<CharacterModule>.Instance.commonRecruitSubModule.commutingConditionDict
                .TryGetValue(studentSource.overwrideCommutingType, out var condition);
            if (hasCondition)
            {
                var blockdata = ObjectTable.GetUIDataInstanceComponment<StudentRecruitConditionUIBlock>("",
                    UILayer.MiddleUI, conditionParent);
                blockdata.gameObject.AddComponent<FocusElement>();
                blockdata.SetData(condition);
            }
            conditionRoot.SetActive(hasCondition);


            // 聚焦
            focusButton.gameObject.SetActive(studentSource.owner is OutsideStudentSource);

            // 投资按钮
            investButton.interactable = true;
            investTips.getTipsObject = () =>
                TipsUtility.GetTextTips(I18nMgr.GetText("投资建设"));

            if (recommendTeacherAbilitys == null)
            {
                recommendTeacherAbilitys = new SimpleElementContainer<SimpleContentUI>(recommendTeacherAbilityPrefab, recommendTeacherAbilityParent.transform);
            }

            // Rows are handed out through TakeOne while this scope is open; IsUsed at the end
            // reports whether any row was taken.
            using var visibleElementByScope = recommendTeacherAbilitys.InitVisibleElementByScope();

            var targetMajorItem = studentSource.targetMajor;
            if (targetMajorItem != null)
            {
                
                var requirementStruct = targetMajorItem.FinalrequirementStructNoLoopWeek;

                // Walks the enum from science to arts inclusive, which relies on those categories
                // being declared next to each other.
                for (CategoryType i = CategoryType.science; i <= CategoryType.arts; i++)
                {
                    var point = targetMajorItem.CourseCategoryPoint[i];
                    if (point <=0)
                    {
                        continue;
                    }

                    var v = requirementStruct.GetValueFromType(i);
                    if (v <= 0)
                    {
                        continue;
                    }

                    
                    var range = studentSource.GetAbilityRange(i.CategoryToBaseProperty());
                    // For example, v = 90, point = 3 and range.x = 50 gives 90/3/3 = 10; the
                    // divisor 0.01*50*0.1*60 = 3 gives 3.33; times 3.87 gives 12.9, shown as
                    // ">13".
                    var day =  v /3 / point / (0.01f * range.x * 0.1f * 60f) * 3.87f;
                    
                    if (day <= 0)
                    {
                        continue;
                    }

                    var item = visibleElementByScope.TakeOne();
                    item.SetData($">{Mathf.CeilToInt(day)}",SpriteTable.GetCatgoryIcon(i, SpriteTable.Size.small));
                }
                
            }

            // The whole estimate section is hidden when no category produced a row.
            recommendTeacherAbilityGo.SetActive(visibleElementByScope.IsUsed);
            
        }

        /// <summary>
        /// The level argument only selects the knock-door label. SetData passes
        /// studentSource.level, so from there the build label is always chosen.
        /// </summary>
        void SetLevel(int level)
        {
            targetBlock.SetData(studentSource,studentSource.targetMajor);
            raceBlock.SetData(studentSource, studentSource.currentLevel.race);
            fee.text=$" ￥{studentSource.dailyFee}<size=14>"+"/"+I18nMgr.GetText("UI人","人");
            RefreshRecruiting();
            knockDoorButton.buttonText.text = level == studentSource.level ? I18nMgr.GetText("修建招生办") : "暂不可用";

            // RefreshRecruiting above has already set this text, so recruiting state just writes
            // the same value again.
            if (studentSource.isRecruiting)
            {
                ButtonText.text = I18nMgr.GetText("招生中");
            }
            //生成tag
            Helpers.DestroyAllChild(goodTagContainer);
            Helpers.DestroyAllChild(badTagContainer);
            // One pooled list is used twice: first for positive tags in the good container, then,
            // after clearing, for all other tags sorted by tagType descending in the bad
            // container. Null entries and tags marked not to display are skipped in both passes.
            using (CollectionPool.GetCollectionScope(out List<Tag> posTags))
            {
                foreach (var randomTag in studentSource.allRandomTags)
                {
                    if (randomTag == null) continue;
                    if (!randomTag.display)
                    {
                        continue;
                    }
                    
                    if (Module<TagAndBuffModule>.Instance.TryGetTag(randomTag.tag, out var tag))
                    {
                        if (tag.tagType == Tag.TagType.Positive) posTags.Add(tag);
                    }
                }

                foreach (var tag in posTags)
                {
                    // The prefab name is built from the tag type, so each tag type needs its own
                    // TagBlock_ prefab.
                    var go = ObjectTable.GetUIDataInstance("TagBlock_"+tag.tagType.ToString(), UILayer.MiddleUI, goodTagContainer);
                    var data = new CharacterTagItem(tag);
                    go.GetComponent<CharacterTagBlock>().SetData(data);
                }
                posTags.Clear();
                foreach (var randomTag in studentSource.allRandomTags)
                {
                    if (randomTag == null) continue;
                    
                    if (!randomTag.display)
                    {
                        continue;
                    }
                    
                    if (Module<TagAndBuffModule>.Instance.TryGetTag(randomTag.tag, out var tag))
                    {
                        if (tag.tagType != Tag.TagType.Positive) posTags.Add(tag);
                    }
                }
                foreach (var tag in posTags.OrderByDescending(t => t.tagType))
                {
                    var go = ObjectTable.GetUIDataInstance("TagBlock_"+tag.tagType.ToString(), UILayer.MiddleUI, badTagContainer);
                    var data = new CharacterTagItem(tag);
                    go.GetComponent<CharacterTagBlock>().SetData(data);
                }
            }
        }

        /// <summary>
        /// Opens the subscribe panel on the top layer and pushes it as a UI state. A live panel
        /// from an earlier click blocks a second one.
        /// </summary>
        void KnockDoor()
        {
            if (subscribePanel)
            {
                return;
            }

            subscribePanel = ObjectTable.GetUIDataInstanceComponment<StudentSourceSubscribePanel>("", UILayer.TopUI);
            subscribePanel.SetData(studentSource);
            
            UI_Main.Instance.PushState(subscribePanel);
        }

        void Resume()
        {
            // The UI updates through the onRecruitingStateChange handler, not directly here.
            studentSource.StartRecruting();
        }

        /// <summary>
        /// PauseRecruiting runs only when the negative confirm button is pressed; cancel does
        /// nothing.
        /// </summary>
        void Puase()
        {
            string title = I18nMgr.GetText("暂停招生");
            string message =I18nMgr.GetText("您确定要暂停招生吗？");
            CommonMessageBox.NewBox(title, message, "removeIcon", new[]
            {
                CommonButton.NewConfirmConfigNegative(studentSource.PauseRecruiting),
                CommonButton.NewCancelConfig()
            }, true);
        }
        
        /// <summary>
        /// Rebinds everything through SetData, then updates the recruiting state again, although
        /// SetLevel inside SetData has already called RefreshRecruiting.
        /// </summary>
        void Refresh()
        {
            SetData(studentSource);
            RefreshRecruiting();
        }

        

        /// <summary>
        /// Stake decides between the knock-door UI and the stake UI. Only a stakeholder that is not
        /// recruiting gets the paused text and bad colours; without a stake the state shows as
        /// recruiting.
        /// </summary>
        void RefreshRecruiting()
        {
            var isRecruiting = studentSource.isRecruiting;
            knockDoorButton.gameObject.SetActive(!studentSource.playerHasStake);
            HasStakeRoot.SetActive(studentSource.playerHasStake);

            if (studentSource.playerHasStake && !isRecruiting )
            {
                stateTMP.text = I18nMgr.GetText("暂停招生");
                stateTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                progressBar.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            }
            else
            {
                stateTMP.text = I18nMgr.GetText("招生中");
                stateTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                progressBar.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
            }

            resumeButton.gameObject.SetActive(studentSource.playerHasStake &&!isRecruiting);
            pauseButton.gameObject.SetActive(isRecruiting);
            knockdoorParent.SetActive(!studentSource.playerHasStake);
            if(isRecruiting)
            {
                ButtonText.text = I18nMgr.GetText("招生中");
            }
            else
            {
                ButtonText.text = I18nMgr.GetText("修建招生办");
            }
        } 

        /// <summary>
        /// Checks run in order: existing stake, cost, then the commuting condition. The first
        /// failure writes its reason into warningtext and returns false. Success writes the build
        /// text to ButtonText, so each call changes the UI.
        /// </summary>
        bool CheckCanSubscribe()
        {
            
            if (studentSource.playerHasStake)
                return false;

            if (!Module<SchoolModule>.Instance.CanConsume(studentSource.GetInitialInvestment(studentSource.playerInitialInvestmentStake)))
            {
                warningtext.text = I18nMgr.GetText("费用不足");   
                return false;
            }

            if (Module<CharacterModule>.Instance.commonRecruitSubModule.commutingConditionDict
                .TryGetValue(studentSource.overwrideCommutingType, out var condition))
            {
                // A missing dictionary entry or a null condition counts as satisfied.
                if (condition != null && !condition.Check())
                {
                    warningtext.text = I18nMgr.GetText("缺少必要设施或家具");
                    return false;
                }
            }

            ButtonText.text = I18nMgr.GetText("修建招生办");
            return true;
        }
        
        /// <summary>
        /// Creates a new relation inspector each time the tip asks for content and binds it to the
        /// current source.
        /// </summary>
        GameObject GetTipsObject()
        {
            var studentSourceRelationInspector =
                ObjectTable.GetUIDataInstanceComponment<StudentSourceRelationInspector>(
                    "", UILayer.MiddleUI);
            studentSourceRelationInspector.SetData(studentSource);
            return studentSourceRelationInspector.gameObject;
        }
        void OnInvest()
        {
            if (developPanel)
            {
                return;
            }

            // The panel is pushed before SetData binds it to the source.
            developPanel = ObjectTable.GetUIDataInstanceComponment<StudentSourceDevelopPanel>("", UILayer.FrontUI);
            UI_Main.Instance.PushState(developPanel);
            developPanel.SetData(studentSource);
        }
        /// <summary>
        /// Clears every UI state, opens the recruit panel on its first tab and points the recruit
        /// view at this source. The search includes inactive children.
        /// </summary>
        void OnRecruit()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.recruitPanel);

            UI_Main.Instance.recruitPanel.GetComponent<TabControl>().SelectTab(0);
            UI_Main.Instance.recruitPanel.GetComponentInChildren<StudentRecruitPanel>(true).SetTab(studentSource);
        }

        void FocusOwner()
        {
            // The null-conditional only covers studentSource; owner is dereferenced directly.
            studentSource?.owner.Focus();
        }
    }
}
