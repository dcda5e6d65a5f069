/*
 * Builds the hover tips and clickable entries that show an organization's stress in the
 * organization graph. It also defines per-level organization data, a job slot that holds at most
 * one character, and a widget that sets an organization's base bear stress from the school level.
 * The tip widgets copy the organization's GiveStressHistory and BearStressHistory into pooled
 * lists for the breakdown rows, then refresh the headline numbers every frame from BearStress and
 * CalculateGiveStress. OrganizationStressInput and OrganizationStressOutput create the down and up
 * tips on demand through I_Tipsable and destroy them again. SingleJobSlot keeps
 * OrganizationModule's change flag and its list of empty necessary slots in step with each hire
 * and dismissal.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using OrganizationalNs = ProjectSchoolNs.OrganizationalNs;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

//UI====================================================================================================

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Tip for an organization's bear stress: a load-over-capacity counter, a state label, and
    /// breakdown rows split into load entries and capacity entries. SetData must run before the
    /// first Update, because Update reads organization without a null check.
    /// </summary>
    public class OrganizationGraphNodeDownTips : UIInfoWidget<ProjectSchoolNs.OrganizationalNs.Organization>
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI currentStressCounterHave;
        public TextMeshProUGUI currentStressCounterCan;
        public TextMeshProUGUI currentStressTotalCount;
        public Image currentStressBG;
        public TextMeshProUGUI StressState;
        public ValueModifyerListWidget outputHaveList;
        public ValueModifyerListWidget outputCanList;
        public GameObject outputRoot;
        OrganizationalNs.Organization organization;
        /// <summary>
        /// Both lists hide zero-value rows and the final total row, since the totals are shown in
        /// the counter texts instead.
        /// </summary>
        private void Awake()
        {
            outputHaveList.hideZeroValue = true;
            outputCanList.hideZeroValue = true;

            outputHaveList.hideFinalValue = true;
            outputCanList.hideFinalValue = true;
        }

        float bear;
        /// <summary>
        /// A root organization (no parent) starts with the output section hidden, but any
        /// organization with at least one job slot turns it back on below, so the job slot count
        /// decides in the end.
        /// </summary>
        public override void SetData(OrganizationalNs.Organization organization)
        {
            this.organization = organization;
            if (this.organization.parent == null)
            {
                outputRoot.SetActive(false);
            }

            title.text = organization.GetOrganizationTemplateName();

            if (this.organization.JobSlotDict.Count > 0)
            {
                outputRoot.SetActive(true);
                // The list is borrowed from a pool and returned when the using block ends; the
                // Where(...).ToList() calls below give each widget its own copy.
                using (CollectionPool.GetCollectionScope<List<ValueModifierHistory>>(out var valueModifierList))
                {
                    ValueModifier bear = organization.BearStressHistory;
                    bear.SetDeltaTime(0);
                    bear.outputHistory(valueModifierList);
                    // Zero Ability is handled before the ratio, so the division below never sees a
                    // zero divisor. With no capacity, the label depends on leaders: if leader
                    // slots exist and at least one is staffed, the manager-collapse text is shown;
                    // if every leader slot is empty, the no-managers text is shown; and if there
                    // are no leader slots at all, the state counts as normal.
                    if (bear.Ability == 0)
                    {
                        using (CollectionPool.GetCollectionScope<List<JobSlot>>(out var leaderJobSlots))
                        {
                            organization.GetLeaderJobSlots(leaderJobSlots);
                            if (leaderJobSlots.Count > 0)
                            {
                                bool anyMembers = false;
                                foreach (var slot in leaderJobSlots)
                                {
                                    if (slot.GetMembers().Count > 0)
                                    {
                                        anyMembers = true;
                                        break;
                                    }
                                }
                                if (anyMembers)
                                {
                                    StressState.text = FrameworkNs.Framework.I18nMgr.GetText("管理人员崩溃");
                                    StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                                }
                                else
                                {
                                    StressState.text = FrameworkNs.Framework.I18nMgr.GetText("没有管理人员");
                                    StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                                }
                            }
                            else
                            {
                                StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                                StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                            }
                        }
                    }
                    else if(bear.Difficulty/bear.Ability <= 1)
                    {
                        // Load within capacity is normal. For example, Difficulty 30 against
                        // Ability 40 gives 0.75, which is normal, while Difficulty 80 against
                        // Ability 40 gives 2, which is abnormal.
                        StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                        StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                    }
                    else
                    {
                        StressState.text = FrameworkNs.Framework.I18nMgr.GetText("异常");
                        StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    }
                    currentStressCounterHave.text = bear.Difficulty.ToString("0");
                    currentStressCounterCan.text = bear.Ability.ToString("0");
                    // Both numbers are rounded to whole values, so 12.6 and 40 show as "13/40".
                    currentStressTotalCount.text = bear.Difficulty.ToString("0") + "/" + bear.Ability.ToString("0");
                    // Subtract entries are the load rows and every other entry is a capacity row;
                    // Line entries go into neither list.
                    outputHaveList.SetData(valueModifierList.Where(t => t.type == ModifyType.Subtract && !(t.type == ModifyType.Line)).ToList());
                    outputCanList.SetData(valueModifierList.Where(t => t.type != ModifyType.Subtract && !(t.type == ModifyType.Line)).ToList());
                }
            }
            else
            {
                // With no job slots there is no breakdown to show, so only the normal label
                // remains.
                outputRoot.SetActive(false);
                StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
        }
        /// <summary>
        /// Runs every frame so the counters follow the live BearStress rather than the snapshot
        /// taken in SetData.
        /// </summary>
        public void Update()
        {
            currentStressCounterHave.text = string.Format("{0:0}", organization.BearStress.Difficulty);
            currentStressCounterCan.text = string.Format("{0:0}", organization.BearStress.Ability);
            currentStressTotalCount.text = string.Format("{0:0}", organization.BearStress.Difficulty) + "/" + string.Format("{0:0}", organization.BearStress.Ability);
            // The background turns bad once Difficulty reaches Ability (for example 40 against
            // 40). The capacity text turns bad when Ability is zero or below.
            currentStressBG.color = organization.BearStress.Difficulty < organization.BearStress.Ability ? ColorPlatteUtil.GlobalTable.ManagementAbility : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            currentStressCounterCan.color = organization.BearStress.Ability > 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
    }
}
//组织结构图节点悬浮窗
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Graph-node tip with a give section and a bear section; Type chooses which of them SetData
    /// builds and Update refreshes.
    /// </summary>
    public class OrganizationGraphNodeTips : UIInfoWidget<OrganizationalNs.Organization>
    {
        /// <summary>
        /// Reused buffer that CalculateGiveStress fills on every SetData and Update, so no new
        /// ValueModifier is created per frame.
        /// </summary>
        ValueModifier giveStress = new ValueModifier(false);

        /// <summary>
        /// Bit flags: Give is 2, Bear is 4 and All is 6, so a Type of All passes both section
        /// checks.
        /// </summary>
        [System.Flags]
        public enum ShowType
        {
            Give = 1 << 1,
            Bear = 1 << 2,
            All = Give | Bear,
        }

        public TextMeshProUGUI title;
        public TextMeshProUGUI upperStressCounter;
        public TextMeshProUGUI currentStressCounterHave;
        public TextMeshProUGUI currentStressCounterCan;
        public TextMeshProUGUI currentStressTotalCount;
        public Image upperStressBG;
        public Image currentStressBG;
        public TextMeshProUGUI StressState;
        public ValueModifyerListWidget inputList;
        public ValueModifyerListWidget outputHaveList;
        public ValueModifyerListWidget outputCanList;
        public GameObject inputRoot;
        public GameObject outputRoot;
        public OrganizationalNs.Organization organization;
        public ShowType Type { get; set; }

        private void Awake()
        {
            inputList.hideZeroValue = true;
            outputHaveList.hideZeroValue = true;
            outputCanList.hideZeroValue = true;

            inputList.hideFinalValue = true;
            outputHaveList.hideFinalValue = true;
            outputCanList.hideFinalValue = true;
        }

        float bear;
        public override void SetData(OrganizationalNs.Organization organization)
        {
            this.organization = organization;
            if (this.organization.parent == null)
            {
                outputRoot.SetActive(false);
            }

            title.text = organization.GetOrganizationTemplateName();

            // The give section is shown only when the Give flag is set and the organization's
            // DisplayGiveStress is true; otherwise it is hidden.
            if ((Type & ShowType.Give) == ShowType.Give && organization.DisplayGiveStress)
            {
                inputRoot.SetActive(true);
                {
                    ValueModifier give = organization.GiveStressHistory;
                    give.SetDeltaTime(0);
                    using (CollectionPool.GetCollectionScope<List<ValueModifierHistory>>(out var valueModifierList))
                    {
                        give.outputHistory(valueModifierList);
                        inputList.SetData(valueModifierList);
                    }
                }
                {
                    // The upper counter shows the surplus from a fresh calculation into
                    // giveStress, not a value taken from the history rows above.
                    organization.CalculateGiveStress(giveStress);
                    upperStressCounter.text = giveStress.abilitySurplus.ToString("0");
                }
            }
            else
            {
                inputRoot.SetActive(false);
            }

            if ((Type & ShowType.Bear) == ShowType.Bear)
            {
                // Unlike the down tip, this section needs at least one regulator job slot, not
                // just any slot.
                if (this.organization.JobSlotDict.Values.Any(j => j.isRegulator))
                {
                    outputRoot.SetActive(true);
                    using (CollectionPool.GetCollectionScope<List<ValueModifierHistory>>(out var valueModifierList))
                    {
                        ValueModifier bear = organization.BearStressHistory;
                        bear.SetDeltaTime(0);
                        bear.outputHistory(valueModifierList);
                        // Zero Ability is checked before the ratio to avoid dividing by zero, and
                        // the leader slots decide the label exactly as in the down tip.
                        if (bear.Ability == 0)
                        {
                            using (CollectionPool.GetCollectionScope<List<JobSlot>>(out var leaderJobSlots))
                            {
                                organization.GetLeaderJobSlots(leaderJobSlots);
                                if (leaderJobSlots.Count > 0)
                                {
                                    bool anyMembers = false;
                                    foreach (var slot in leaderJobSlots)
                                    {
                                        if (slot.GetMembers().Count > 0)
                                        {
                                            anyMembers = true;
                                            break;
                                        }
                                    }
                                    if (anyMembers)
                                    {
                                        StressState.text = FrameworkNs.Framework.I18nMgr.GetText("管理人员崩溃");
                                        StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                                    }
                                    else
                                    {
                                        StressState.text = FrameworkNs.Framework.I18nMgr.GetText("没有管理人员");
                                        StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                                    }
                                }
                                else
                                {
                                    StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                                    StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                                }
                            }
                        }
                        else if (bear.Difficulty / bear.Ability <= 1)
                        {
                            // Ratio of at most 1 is normal: 30 against 40 is normal, 80 against 40
                            // is not.
                            StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                            StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                        }
                        else
                        {
                            // This tip uses the management-abnormal key where the down tip uses
                            // the plain abnormal key.
                            StressState.text = FrameworkNs.Framework.I18nMgr.GetText("管理异常");
                            StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        }
                        currentStressCounterHave.text = bear.Difficulty.ToString("0");
                        currentStressCounterCan.text = bear.Ability.ToString("0");
                        currentStressTotalCount.text = bear.Difficulty.ToString("0") + "/" + bear.Ability.ToString("0");
                        outputHaveList.SetData(valueModifierList.Where(t => t.type == ModifyType.Subtract && !(t.type == ModifyType.Line)).ToList());
                        outputCanList.SetData(valueModifierList.Where(t => t.type != ModifyType.Subtract && !(t.type == ModifyType.Line)).ToList());
                    }
                }
                else
                {
                    outputRoot.SetActive(false);
                    StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                    StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
            }
            else
            {
                // Without the Bear flag, the output section is hidden and the label stays normal.
                outputRoot.SetActive(false);
                StressState.text = FrameworkNs.Framework.I18nMgr.GetText("正常");
                StressState.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
        }
        /// <summary>
        /// Each section is refreshed only when its flag is set. The give check here tests only the
        /// flag, not DisplayGiveStress.
        /// </summary>
        public void Update()
        {
            if ((Type & ShowType.Give) == ShowType.Give)
            {
                organization.CalculateGiveStress(giveStress);
                upperStressCounter.text = string.Format("{0:0}", giveStress.abilitySurplus);
                // The background uses BearStress.abilitySurplus: zero or above gives the
                // management-difficulty color, below zero gives the bad color.
                upperStressBG.color = organization.BearStress.abilitySurplus >= 0 ? ColorPlatteUtil.GlobalTable.ManagementDifficulty : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
            if ((Type & ShowType.Bear) == ShowType.Bear)
            {
                currentStressCounterHave.text = string.Format("{0:0}", organization.BearStress.Difficulty);
                currentStressCounterCan.text = string.Format("{0:0}", organization.BearStress.Ability);
                currentStressTotalCount.text = string.Format("{0:0}", organization.BearStress.Difficulty) + "/" + string.Format("{0:0}", organization.BearStress.Ability);
                currentStressBG.color = organization.BearStress.Difficulty < organization.BearStress.Ability ? ColorPlatteUtil.GlobalTable.ManagementAbility : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                // Here the capacity text stays good at an Ability of exactly zero and turns bad
                // only below zero.
                currentStressCounterCan.color = organization.BearStress.Ability >= 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
    }
}
//组织结构图节点悬浮窗
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Tip with only the give section: history rows plus the surplus from CalculateGiveStress,
    /// refreshed each frame. There is no Type check, so it is always built in full.
    /// </summary>
    public class OrganizationGraphNodeUpTips : UIInfoWidget<OrganizationalNs.Organization>
    {
        ValueModifier giveStress = new ValueModifier(false);

        public TextMeshProUGUI title;
        public TextMeshProUGUI upperStressCounter;
        public Image upperStressBG;
        public ValueModifyerListWidget inputList;
        public OrganizationalNs.Organization organization;
        private void Awake()
        {
            inputList.hideZeroValue = true;
            inputList.hideFinalValue = true;
        }

        float bear;
        public override void SetData(OrganizationalNs.Organization organization)
        {
            this.organization = organization;

            title.text = organization.GetOrganizationTemplateName();

            {
                ValueModifier give = organization.GiveStressHistory;
                give.SetDeltaTime(0);
                using (CollectionPool.GetCollectionScope<List<ValueModifierHistory>>(out var valueModifierList))
                {
                    give.outputHistory(valueModifierList);
                    inputList.SetData(valueModifierList);
                }
            }
            {
                organization.CalculateGiveStress(giveStress);
                upperStressCounter.text = giveStress.abilitySurplus.ToString("0");
            }
        }
        public void Update()
        {
            organization.CalculateGiveStress(giveStress);
            upperStressCounter.text = string.Format("{0:0}", giveStress.abilitySurplus);
            upperStressBG.color = organization.BearStress.abilitySurplus >= 0 ? ColorPlatteUtil.GlobalTable.ManagementDifficulty : ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
    }
}
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Asset listing the organization levels, edited in the inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "OrganizationLevelConfig", menuName = "DataTable/Organization/OrganizationLevelConfig")]
    public class OrganizationLevelConfig : ScriptableObject
    {
        public OrganizationLevel[] levels;

        /// <summary>
        /// Unity calls Reset when the asset is created or reset in the editor; this fills the array
        /// with five empty levels.
        /// </summary>
        private void Reset()
        {
            levels = new OrganizationLevel[5];
            for (int i = 0; i < 5; i++)
            {
                levels[i] = new OrganizationLevel();
            }
        }
    }

    /// <summary>
    /// One entry of OrganizationLevelConfig.levels.
    /// </summary>
    [System.Serializable]
    public class OrganizationLevel
    {
        public OrganizationPorperty requirement;
        [Tooltip("设施效果(1+x)：获取知识/研究速度/管理能力/交互速度/售卖价格")]
        public float efficiencyBuff;
        [Tooltip("设施维修费(x)")]
        public float maintenanceCostFactor;
    }
}
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Clickable entry whose hover tip is an OrganizationGraphNodeDownTips for the stored
    /// organization and whose click opens the organization graph focused on it.
    /// </summary>
    public class OrganizationStressInput : UIInfoWidget<OrganizationalNs.Organization>, I_Tipsable
    {
        private OrganizationalNs.Organization organization;
        public Button btn;


        /// <summary>
        /// A null organization is stored but gets no click listener. Existing listeners are removed
        /// first so that repeated SetData calls do not stack handlers.
        /// </summary>
        public override void SetData(OrganizationalNs.Organization organization)
        {
            this.organization = organization;
            if (organization == null)
            {
                return;
            }
             btn.onClick.RemoveAllListeners();
             btn.onClick.AddListener(OnClickButton);
        }

        public bool Tipsable => true;

        /// <summary>
        /// Each call creates a new tip instance on the MiddleUI layer; the tip is handed back to
        /// DestoryTipsData for removal.
        /// </summary>
        public GameObject GetTipsData()
        {
            OrganizationGraphNodeDownTips tips = ObjectTable.GetUIDataInstanceComponment<OrganizationGraphNodeDownTips>("",UILayer.MiddleUI);
            tips.SetData(organization);
            return tips.gameObject;
        }

        void OnDestroy()
        {
            // Listeners are cleared only while the button reference still exists.
            if (btn)
            {
                btn.onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Clicks are ignored when no organization is stored.
        /// </summary>
        void OnClickButton()
        {
            if (organization == null)
            {
                return;
            }
            UI_Main.Instance.OrganizationGraph.OpenAndFocus(organization);
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Same pattern as OrganizationStressInput, but the tip is the up tip and a click also opens
    /// the crew page.
    /// </summary>
    public class OrganizationStressOutput : UIInfoWidget<OrganizationalNs.Organization>, I_Tipsable
    {
        private OrganizationalNs.Organization organization;
        public Button btn;


        public override void SetData(OrganizationalNs.Organization organization)
        {
            this.organization = organization;
            if (organization == null)
            {
                return;
            }
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(OnClickButton);
        }

        void OnDestroy()
        {
            btn.onClick.RemoveAllListeners();
        }

        void OnClickButton()
        {
            if (organization == null)
            {
                return;
            }
            UI_Main.Instance.OrganizationGraph.OpenAndFocus(organization);
            // After focusing the graph, the organization inspector switches to its crew page.
            ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
        }

        /// <summary>
        /// A null organization, or one that does not display give stress, offers no tip.
        /// </summary>
        public bool Tipsable => organization && organization.DisplayGiveStress;

        public GameObject GetTipsData()
        {
            OrganizationGraphNodeUpTips tips = ObjectTable.GetUIDataInstanceComponment<OrganizationGraphNodeUpTips>("", UILayer.MiddleUI);
            tips.SetData(organization);
            return tips.gameObject;
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}

//=================================================================

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Job slot with capacity one: the single character field is the member, and it is null when
    /// the slot is empty.
    /// </summary>
    [System.Serializable]
    public class SingleJobSlot : JobSlot
    {
        CharacterEntity character;

        public override int MemberCount => character != null ? 1 : 0;
        public override bool Contains(CharacterEntity characterEntity) => character == characterEntity;
        public CharacterEntity Character { get => character; }
        public override int Capacity => 1;
        public override CharacterEntity GetMember()
        {
            return character;
        }
        /// <summary>
        /// One array shared by every SingleJobSlot, so a list returned by GetMembers is overwritten
        /// by the next GetMembers call on any single slot; callers must read it before calling
        /// again.
        /// </summary>
        private static CharacterEntity[] tmpResult = new CharacterEntity[1];
        public override IReadOnlyList<CharacterEntity> GetMembers()
        {
            if (character != null)
            {
                tmpResult[0] = character;
                return tmpResult;
            }
            else
            {
                // An empty slot returns an empty array with Count 0.
                return Array.Empty<CharacterEntity>();
            }
        }

        /// <summary>
        /// Returns false for a null character or for one already in this slot; otherwise it
        /// replaces any current holder and returns true.
        /// </summary>
        public override bool SetupCharacter(CharacterEntity characterEntity,bool isLoading = false)
        {
            void callback()
            {
                // The previous holder is relieved without change notification, so the slot is not
                // reported empty, or added to the necessary-empty list, just before it is
                // refilled.
                if (character != null)
                {
                    RelieveCurrentCharacter(false);
                }


                // The job is linked before the field is set and before OnAddCharacter fires, so
                // listeners see the new character already in the slot.
                LinkJob(characterEntity);
                character = characterEntity;
                OnAddCharacter?.Invoke(character);

                //解决员工初始不会获得的问题
                #region 添加属性

                if (isRegulator)
                {
                    // Regulator slots give the character WorkStress; other slots give
                    // DisciplineProperty.
                    characterEntity.AddCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress);
                }
                else
                {
                    characterEntity.AddCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty);
                }

                // WorkEnergy is added only for Staff jobs, and only when CharacterModule has not
                // locked that property type.
                if (characterEntity.Job is Staff && !Module<CharacterModule>.Instance.LockPropertyType.Contains(CharacterCustomPropertyType.WorkEnergy))
                {
                    characterEntity.AddCharacterCustomProperty<WorkEnergy>(CharacterCustomPropertyType.WorkEnergy);
                }
                #endregion
                
                OnMemberChanged?.Invoke();
                Module<OrganizationModule>.Instance.HaveJobChanged = true;
                // Filling a necessary slot removes it from OrganizationModule's empty list and
                // raises the fill event.
                if (nessary)
                {
                    Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Remove(this);
                    Module<OrganizationModule>.Instance.onNessaryJobSlotFill?.Invoke(this);
                }
                
                // Ability checks run last, after the character is in place and the change events
                // have fired.
                GiveMinStaffAbility(characterEntity);
                CheckAbilityCapable();
                
                
            }
            
            // These guards run before the local function, so a rejected call changes nothing.
            if (characterEntity==null) return false;
            if (character==characterEntity)
            {
                return false;
            }

            callback();

            return true;
        }

        /// <summary>
        /// If the character is not this slot's holder, an error is logged and false is returned.
        /// </summary>
        public override bool RelieveCharacter(CharacterEntity characterEntity)
        {
            if (characterEntity==null) return false;
            
            if (character != characterEntity)
            {
                Debug.LogError("无法解任，该角色不属于这个职业槽位");
                return false;
            }
            
            RelieveCurrentCharacter();
            return true;
        }

        /// <summary>
        /// Clears the slot. notifyChanged controls only the change events and the necessary-empty
        /// list; the ability check at the end always runs.
        /// </summary>
        void RelieveCurrentCharacter(bool notifyChanged = true)
        {
            if (character == null)
            {
                return; 
            }

            // Behaviours are removed only when this slot's organization exists and has a schedule.
            // Only behaviours whose memory entry "organization jobslot" holds this same
            // organization are removed.
            if (Organization && Organization.Schedule != null)
            {
                character.RemoveAllBehaviour(c =>
                {
                    if (c.Memory.TryGetValue("organization jobslot", out var result))
                    {
                        if (result.value is Organization organization)
                        {
                            return organization == Organization;
                        }
                    }

                    return false;
                });
            }

            UnlinkJob(character);
            // OnFireCharacter receives the character before the field is cleared.
            OnFireCharacter?.Invoke(character);
            character = null;
            // With notification on, the empty event fires for every slot, and only necessary slots
            // are added to the necessary-empty list.
            if (notifyChanged)
            {
                OnMemberChanged?.Invoke();
                Module<OrganizationModule>.Instance.HaveJobChanged = true;
                Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty?.Invoke(this);
                if (nessary)
                {
                    Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Add(this);
                }
            }
            // Because this check runs even when notification is suppressed, replacing a holder in
            // SetupCharacter runs CheckAbilityCapable twice.
            CheckAbilityCapable();
        }

        
        
        /// <summary>
        /// A slot holds at most one character, so relieving all of them means relieving the current
        /// holder.
        /// </summary>
        public override void RelieveAllCharacter()
        {
            RelieveCurrentCharacter();
        }
    }
}
namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// Organization widget that sets the organization's BaseBearStress from BaseManager, indexed by
    /// school level, and updates it on each level change while the widget is started.
    /// </summary>
    [System.Serializable]
    [OdinSerializeFlag]
    public class BaseStressPerLevelWidget : OrganizationWidget
    {
        /// <summary>
        /// One value per school level, starting at level 0; a level past the end of the list throws
        /// an exception when Refresh indexes it.
        /// </summary>
        public List<float> BaseManager;

        protected override void OnStart()
        {
            base.OnStart();
            Module<SchoolModule>.Instance.onLevelChange += Refresh;
            // Applied once at start, so the value is correct before the first level change.
            Refresh(Module<SchoolModule>.Instance.schoolLv);
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<SchoolModule>.Instance.onLevelChange -= Refresh;
            // After unsubscribing, the value for the current level is applied once more.
            Refresh(Module<SchoolModule>.Instance.schoolLv);
        }

        /// <summary>
        /// The level is read from SchoolModule directly, so the count passed in by onLevelChange is
        /// not used; for example, at schoolLv 2 the organization gets BaseManager[2].
        /// </summary>
        void Refresh(int count)
        {
            organization.BaseBearStress = BaseManager[Module<SchoolModule>.Instance.schoolLv];
        }
    }
}
