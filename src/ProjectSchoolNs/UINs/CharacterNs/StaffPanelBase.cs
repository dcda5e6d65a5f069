/*
 * Base panel for staff lists, such as teachers, which shows either all staff or one category in a
 * shared table. Subclasses supply the staff sub-module, the recruit action and the category
 * filter. RefreshData refills currentCharacterGroup and runs on open, on tab changes, and on
 * staff-count or job-change events. These events are subscribed only while the panel is enabled.
 * Every frame it also mirrors the recruiter's progress and keeps an active/total cultivation-plan
 * counter. Clicking a row selects the character on the map. The assign button opens a menu of open
 * job slots for a single staff member.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

    using FrameworkNs;
    using FrameworkNs.UINs;
    using FrameworkNs.UtilitiesNs;
    using Framework = FrameworkNs.Framework;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public abstract class StaffPanelBase : UIPanelBase
    {
        //角色表格
        [SerializeField]
        protected CharacterTableBox characterPanel;
        //教职工表格
        [SerializeField]
        private TabTitle allTeacher;
        //过滤器
        [SerializeField, UIPrefabAsset(typeof(CharacterGroupFilter))]
        private string[] filters;
        [SerializeField]
        private Button recruit;
        [SerializeField]
        private Button cultivation;
        [SerializeField]
        private TextMeshProUGUI cultivationCount;
        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private SampleSlider progressBar; 
        [SerializeField]
        private TextMeshProUGUI progressText; 
        /// <summary>
        /// Guards InitCharacterPanel so the click handler and cell setup are attached only once.
        /// </summary>
        private bool initedCharacterPanel;
        /// <summary>
        /// One group instance is reused and cleared on each refresh instead of being reallocated.
        /// </summary>
        protected readonly CharacterGroup currentCharacterGroup = new CharacterGroup(null, null, null, null);
        /// <summary>
        /// Chooses which branch RefreshData takes. It is set to All in Awake and changed by
        /// subclass category tabs.
        /// </summary>
        protected DisplayType displayType;

        /// <summary>
        /// Supplies both the staff list and the OnStaffCountChanged event this panel subscribes to.
        /// </summary>
        protected abstract StaffSubModuleBase subModule { get; }
        protected IReadOnlyList<CharacterEntity> staffList => subModule.staffList;

        /// <summary>
        /// 初始化角色面板（lazy init）
        /// </summary>
        private void InitCharacterPanel()
        {
            if (initedCharacterPanel) return;
            initedCharacterPanel = true;
            characterPanel.TitleContext = new TableBoxTitleContext();
            CharacterVerticalListView listView = characterPanel.ListView;
            // Subscribed once, guarded by the flag, so a cell click never fires the handler twice.
            listView.OnClickItem += OnClickCell;
            characterPanel.ListView.InitCells(InitCell);
            characterPanel.Init(filters);
        }

        private void InitCell(IListViewCell cell)
        {
            if (cell is CharacterListViewCellProxy proxy)
            {
                //绑定事件
                proxy.OnClickAssign = OnClickAssign;
                var stateCard = proxy.CharacterCard as StaffStateCard;
            }
        }
        private void OnClickAssign(Button sender, IViewData<CharacterEntity> obj)
        {
            // Group header rows and empty rows open no menu.
            if (obj.IsGroup) return;
            if (obj.Data == null) return;
            ShowMenu(sender.transform as RectTransform, new[] { obj.Data });
        }
        

        /// <summary>
        /// SelectAllStaff runs here while the panel is usually still closed. RefreshData then
        /// returns early, but the table is initialized and displayType starts as All.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // 全部老师分区
            allTeacher.Events.OnOpened.AddListener(SelectAllStaff);
            recruit.onClick.AddListener(OpenRecruitPanel);
            cultivation.onClick.AddListener(OpenCultivationListPanel);
            closeBtn.onClick.AddListener(PopState);
            // 打开时默认设置所有角色tab页
            SelectAllStaff();
        }

        private void OpenCultivationListPanel()
        {
            var cultivationListPanel = ObjectTable.GetUIDataInstanceComponment<CultivationListPanel>(nameof(CultivationListPanel), UILayer.TopUI);
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(cultivationListPanel);
        }
        /// <summary>
        /// Runs every frame while active, so the bar follows the recruiter without events.
        /// </summary>
        private void Update()
        {
            float progress = Module<CharacterModule>.Instance.teacherRecruitSubModule.recruiter.progress;
            progressBar.value = progress;
            progressText.text = TextUtil.Percent(progress);
        }
        
        /// <summary>
        /// The isOpen guard stops a second open from re-running base setup and refresh. The
        /// cultivation counter is filled directly here because it otherwise changes only on events.
        /// </summary>
        public override void OpenPanel()
        {
            //重复打开问题
            if (isOpen) return;
            base.OpenPanel();
            transform.SetAsLastSibling();
            OnCultivationStateChanged(null);
            RefreshData();
        }
        /// <summary>
        /// Each subscription here is removed in OnDisable, so a disabled panel receives no
        /// refreshes.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // 数据改变时 同时修改教师panel 班级panel
            subModule.OnStaffCountChanged += RefreshData;
            Module<OrganizationModule>.Instance.OnJobChanged += RefreshData;
            Module<CultivationModule>.Instance.OnCultivationStateChanged += OnCultivationStateChanged;
        }

        

        protected override void OnDisable()
        {
            Module<OrganizationModule>.Instance.OnJobChanged -= RefreshData;
            subModule.OnStaffCountChanged -= RefreshData;
            Module<CultivationModule>.Instance.OnCultivationStateChanged -= OnCultivationStateChanged;
            // Leaving the panel also clears any pending teacher salary edit state.
            Module<CharacterModule>.Instance.StaffSubModule.ClearTeacherModifySalaryState();
            base.OnDisable();
        }

        /// <summary>
        /// The argument is ignored, and the counter is rebuilt from all widgets. For example, two
        /// widgets with three plans each, one of them neither idle nor finished, show "1/6".
        /// </summary>
        private void OnCultivationStateChanged(CultivationPlan arg2)
        {
            int count = 0;
            int fullCount = 0;
            foreach (CultivationWidget widget in Module<CultivationModule>.Instance.cultivationWidgets)
            {
                foreach (CultivationPlan plan in widget.CultivationPlans)
                {
                    fullCount++;
                    if (plan.State != CultivationPlanState.idle && plan.State != CultivationPlanState.finish)
                    {
                        count++;
                    }
                }
            }
            cultivationCount.text = count.ToString() + "/" + fullCount.ToString();
        }

        private void AssignedCharacterEntities(Organization organization, JobSlot jobSlot, CharacterEntity characterEntity)
        {
            jobSlot.SetupCharacter(characterEntity);
        }

        public virtual void RefreshData()
        {
            // Events can arrive while the panel is enabled but closed, so the refill is skipped
            // until OpenPanel calls it again.
            if (!isOpen) return;
            currentCharacterGroup.Clear();
            // For CategoryType the subclass sets the group name and adds members to the already
            // cleared group.
            switch (displayType)
            {
                case DisplayType.All:
                    currentCharacterGroup.GroupName = Framework.I18nMgr.GetText("全部");
                    currentCharacterGroup.Icon = null;
                    currentCharacterGroup.AddRange(staffList);
                    break;
                case DisplayType.CategoryType:
                    RefreshDisplayByCategory();
                    break;
            }
            // Title and rows are both taken from the shared group after either branch has filled
            // it.
            characterPanel.UpdateTitle(currentCharacterGroup.GroupName);
            characterPanel.UpdateData(currentCharacterGroup, true);
        }

        protected abstract void OpenRecruitPanel();

        protected abstract void RefreshDisplayByCategory();

        protected enum DisplayType
        {
            All , 
            CategoryType
        }

        private void SelectAllStaff()
        {
            InitCharacterPanel();
            displayType = DisplayType.All;
            RefreshData();
        }

        private void OnClickCell(PointerEventData eventData, IViewData<CharacterEntity> data)
        {
            if (data.IsGroup) return;
            if (data.Data == null) return;
            // A single left click selects the character. Any multi-click, with any button, selects
            // it and also calls Focus on it.
            if (eventData.clickCount == 1)
            {
                if (eventData.button == PointerEventData.InputButton.Left)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Data);
                }
            }
            else if (eventData.clickCount > 1)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Data);
                data.Data.Focus();
            }
        }

        private void ShowMenu(RectTransform target, IReadOnlyList<CharacterEntity> characterEntities)
        {
            // The list is rented from a pool and returned when the using scope ends, so
            // CommonUIMenu.NewMenu is called before that.
            if(characterEntities.IsNullOrEmpty())return;
            
            bool isTeacherPanel = this is TeacherPanel;

            using var _ = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope(out List<CommonUIMenu.CommonUIMenuElement> menuElements);
            PushJobSelector(isTeacherPanel, characterEntities, menuElements);
            // With no eligible slots, no menu opens at all.
            if(menuElements.Count <= 0)return;
            
            string title = isTeacherPanel ? Framework.I18nMgr.GetText("分配教师至") : Framework.I18nMgr.GetText("分配职员至");
            CommonUIMenu.NewMenu(target, title, menuElements); 
        }

        private void PushJobSelector(bool isTeacherPanel, IReadOnlyList<CharacterEntity> characterEntities, List<CommonUIMenu.CommonUIMenuElement> menuElements)
        {
            // Only single-character assignment is supported, so a multi-select yields an empty
            // menu.
            if (characterEntities.IsNullOrEmpty() || characterEntities.Count != 1) return;
            
            var c = characterEntities[0];
            // The menu is built only for characters whose job is Staff, since the certificate
            // check needs it.
            if (c?.Job is not Staff staff) return;
            
            // 收集选项
            foreach (var (_, organizationalBase) in Module<OrganizationModule>.Instance.OrganizationDict)
            {
                var o = organizationalBase as Organization;
                if (o == null) continue;
                

                // 非教师面板时跳过班级
                if(!isTeacherPanel && organizationalBase is Class) continue;
                
                foreach (var (_, jobSlot) in o.JobSlotDict)
                {
                    // Only slots open to all groups or to teachers are listed.
                    if (jobSlot.SuitableGroupType != SuitableGroupType.All && jobSlot.SuitableGroupType != SuitableGroupType.Teachers) continue;
                    // A slot with an offer condition is listed only if it passes for this
                    // character. A slot with no condition is always allowed.
                    if (jobSlot.GetOfferCondition() != null && !jobSlot.GetOfferCondition().CheckCondition(c).Item1) continue;
                    if(!staff.HasCertificateFunctions(jobSlot.certificateNeeded))continue;
                    
                    // 满员时不显示
                    int memberCount = jobSlot.MemberCount;
                    int capacityCount = jobSlot.Capacity;
                    // Full slots are hidden. For example, 3 members with capacity 3 are skipped.
                    if(memberCount >= capacityCount)continue;

                    // Single-seat slots omit the count, and larger slots show occupancy, for
                    // example "(2/3)".
                    if (capacityCount <= 1)
                    {
                        menuElements.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(
                            o.GetIcon(), $"{o.GetName()} {jobSlot.GetJobSlotName()}", () =>
                            {
                                AssignedCharacterEntities(o, jobSlot, c);
                            }));
                    }
                    else
                    {
                        menuElements.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(
                            o.GetIcon(), 
                            $"{o.GetName()} {jobSlot.GetJobSlotName()}({memberCount}/{capacityCount})",
                            () =>
                            {
                                AssignedCharacterEntities(o, jobSlot, c);
                            }));
                    }
                    // After the first eligible slot, the loop moves on, so each organization
                    // contributes at most one menu entry.
                    break;
                }
            }
        }
    }
}
