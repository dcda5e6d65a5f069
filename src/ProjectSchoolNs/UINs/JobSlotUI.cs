/*
 * Shows a job slot and lets characters be assigned to it, either by dragging elements onto it or
 * by picking them in a character select box. While enabled, it listens to drag begin and end
 * events so its frame can signal whether any dragged element would fit, and to character-list and
 * job-change events so it can refresh. Placement checks look at the slot's capacity, current
 * members and offer condition, and write their reasons into an optional StringBuilder that the
 * drag container can show. Clicking the panel opens or reuses a select box for the slot, filled
 * with a pool of eligible characters. Choices made in the box and drops both end in PutCharacters,
 * which subclasses override.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AliasNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs
{
    public class JobSlotUI<TJobSlot>:DataUIBase<TJobSlot>, ICommonUIElementContainer, IHighlightFrameTarget
        where TJobSlot:JobSlot
    {
        /// <summary>
        /// Prefab name passed to SelectBox.GetOrCreateSelectBox; it only matters when a new box has
        /// to be created.
        /// </summary>
        public string CharacterSelectBoxPrefab { get; set; } = "CharacterSelectBox";
        /// <summary>
        /// Transform that the opened select box is attached to through SetTarget, for both new and
        /// reused boxes.
        /// </summary>
        [SerializeField] protected Transform selectBoxPovit;
        
        /// <summary>
        /// Drag feedback: state 1 while some dragged element fits this slot, -1 while none does,
        /// and 0 once the drag ends.
        /// </summary>
        [SerializeField] protected DragCallBackFrame dragCallBackFrame;
        /// <summary>
        /// Optional; AfterChangeData sets its FullName to a key built from the slot, or to null.
        /// </summary>
        [SerializeField] protected RedPointDisplay redPointDisplay;
        [SerializeField] protected Button panelButton;
        /// <summary>
        /// Created on the first non-null data and kept afterwards; its Alias is handed to the
        /// select box.
        /// </summary>
        protected AliasHandler aliasHandler;
        /// <summary>
        /// Holds the last recruit panel opened, so the close handler can unsubscribe from that same
        /// panel.
        /// </summary>
        protected UIPanelBase recruitPanel;
        protected CharacterGroupSelecterV2 selecter;
        /// <summary>
        /// When set, OpenSelectBox hands the real opening routine to this hook instead of running
        /// it, so the hook decides whether and when the box opens.
        /// </summary>
        [NonSerialized]public Action<Action> CustomOpenSelectBox;
        
        #region 生命周期
        protected virtual void Awake()
        {
            panelButton.onClick.AddListener(OpenSelectBox);
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            // Each subscription added here is removed in OnDisable, so a re-enabled element never
            // holds doubled handlers.
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement 
                += OnBeginDragElement;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement 
                += OnEndDragElement;

            Module<CharacterModule>.Instance.onCharacterListChange += RefreshUI;
            Module<OrganizationalNs.OrganizationModule>.Instance.OnJobChanged += RefreshUI;
        }

        protected override void OnDisable()
        {
            // Every source is null-checked before unsubscribing, so disabling still completes when
            // a singleton or module instance is gone.
            if (SingletonMonoBehaviour<CommonUIDragHander>.Instance != null)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement 
                    -= OnBeginDragElement;
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement 
                    -= OnEndDragElement;
            }

            if (Module<CharacterModule>.Instance != null)
            {
                Module<CharacterModule>.Instance.onCharacterListChange -= RefreshUI;
            }
            if (Module<OrganizationalNs.OrganizationModule>.Instance != null)
            {
                Module<OrganizationalNs.OrganizationModule>.Instance.OnJobChanged -= RefreshUI;
            }
            // Closes any select box opened for this slot, so a box does not stay open after its
            // slot element is disabled.
            SelectBox.CloseSelectBox(GenericData);
            base.OnDisable();
        }
        #endregion

        #region 拖拽响应
        /// <summary>
        /// Stops at the first dragged element that fits. A null builder is passed because only the
        /// yes-or-no answer is needed here.
        /// </summary>
        void OnBeginDragElement(Component ParentPanel, IReadOnlyList<IPutableComponent> putableComponents)
        {
            bool hasPutable = false;
            foreach (var putableComponent in putableComponents)
            {
                if (CanPutable(putableComponent, null))
                {
                    hasPutable = true;
                    break;
                }
            }
            dragCallBackFrame.SetState(hasPutable ? 1 : -1);
        }

        void OnEndDragElement(Component ParentPanel, 
            IReadOnlyList<IPutableComponent> dragCharacter)
        {
            dragCallBackFrame.SetState(0);
        }
        #endregion

        #region 可放置判断
        protected virtual bool CanPutable(IPutableComponent putableComponent, StringBuilder sb)
        {
            // A capacity of zero or less rejects every drop before the data is even looked at.
            if (this.GenericData.Capacity <= 0) return false;
            var data = putableComponent.GetDataObject();
            // Three kinds of data are accepted: a bare character, a single-character cell and a
            // group cell. Any other data is rejected.
            if (data is CharacterEntity characterEntity)
            {
                return CanPutCharacter(characterEntity, sb);
            }
            if (data is IViewData<CharacterEntity> cellData)
            {
                if (cellData.IsGroup == false)
                {
                    return CanPutCharacter(cellData.Data, sb);
                }

                // For a group, a full slot refuses at once. Otherwise the group fits if at least
                // one member passes; for example, in a group of three where only the second
                // passes, the result is true.
                if (GenericData.MemberCount >= GenericData.Capacity)
                {
                    sb?.AppendLine(Framework.I18nMgr.GetText("无法分配，已达人员上限"));
                    return false;
                }

                for (int i = 0; i < cellData.Datas.Count; i++)
                {
                    characterEntity = cellData.Datas[i];
                    if (CanPutCharacter(characterEntity, sb))
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }
        protected virtual bool CanPutCharacter(CharacterEntity characterEntity, StringBuilder sb)
        {
            // When the slot is full, the message is only recorded here. The result is decided by
            // the membership and condition checks below.
            if (GenericData.MemberCount >= GenericData.Capacity)
            {
                sb?.AppendLine(Framework.I18nMgr.GetText("无法分配，已达人员上限"));
            }
            if (GenericData.Contains(characterEntity))
            {
                sb?.AppendLine(Framework.I18nMgr.GetText("已被分配到此设施"));
                return false;
            }
            // With no offer condition, any character who is not already a member passes. A failing
            // condition's message is appended only when it is non-empty.
            var condition = GenericData.GetOfferCondition();
            if (condition == null || condition.IsPassed(characterEntity, out string msg))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(msg))
            {
                sb?.Append(msg);
            }
            return false;
        }
        #endregion

        
        #region 数据更新
        protected override void BeforeChangeData(TJobSlot oldData)
        {
            base.BeforeChangeData(oldData);
        }

        protected override void AfterChangeData(TJobSlot newData)
        {
            base.AfterChangeData(newData);
            string alias = null;
            if (newData == null)
            {
                aliasHandler?.SetAlias(null);
            }
            else
            {
                if (aliasHandler == null)
                {
                    aliasHandler = new AliasHandler(gameObject);
                }
                // The alias text comes from the slot's localized name value, for example
                // "JobSlot_" followed by that value.
                aliasHandler.SetAlias("JobSlot_" + newData.JobSlotNameI18n.Value);
                // The red point key exists only when the slot belongs to an organization. For
                // example, organization Id 7 and slot Id 3 give
                // "Organization.State.7.1.NoMember.3".
                alias = newData.Organization != null ? 
                    $"Organization.State.{newData.Organization.Id}.1.NoMember.{newData.Id}" 
                    : null;
            }

            if (redPointDisplay)
            {
                redPointDisplay.FullName = alias;
            }
        }
        /// <summary>
        /// Empty in the base class; subclasses draw the slot's contents here.
        /// </summary>
        protected override void RefreshUI(TJobSlot data)
        {
        }
        #endregion

        #region 选择面板
        public virtual void OpenSelectBox()
        {
            // With no slot data there is nothing to select for, so even the custom hook is
            // skipped.
            if (GenericData == null) return;

            if (CustomOpenSelectBox != null)
            {
                CustomOpenSelectBox(InternalOpenSelectBox);
                return;
            }
            InternalOpenSelectBox();
        }

        void InternalOpenSelectBox()
        {
            // True means a new box was created. Only then are handlers subscribed and the box
            // configured, so reopening never doubles OnClickEmpty or OnSelectItems; an existing
            // box is only refreshed.
            if (SelectBox.GetOrCreateSelectBox(GenericData, CharacterSelectBoxPrefab,
                    out CharacterSelectBoxV2 characterSelectBox))
            {
                characterSelectBox.ElementAliasEntities = aliasHandler?.Alias;
                characterSelectBox.OnClickEmpty += OpenRecruitPanel;
                characterSelectBox.OnSelectItems += OnBoxSelectCharacters;
                characterSelectBox.Init(GenericData.SelecterFilters);

                characterSelectBox.UpdateTitle(
                    Framework.I18nMgr.GetText("选择") + " " + GenericData.GetJobSlotName());
                // Job-slot and ability settings apply only when the box's table is a
                // CharacterTableBox. The ability filter applies only when the slot needs an
                // ability.
                if (characterSelectBox.TableBox is CharacterTableBox characterTableBox)
                {
                    characterTableBox.SetJobSlot(GenericData);
                    if (GenericData.needAbility)
                    {
                        characterTableBox.SetAbilityType(GenericData.abilityType, GenericData.minAbility);
                    }
                }

                // The pool method itself is passed rather than a list, so the box gets its
                // characters by calling GetCharacterPool.
                characterSelectBox.SetData(GetCharacterPool,
                    GenericData.ClassifyType,
                    GenericData.certificateNeeded);
                
                // Subclass hook; it runs only for a newly created box.
                InitSelectBox(characterSelectBox);
            }
            else
            {
                characterSelectBox.RefreshBox();
            }

            if (characterSelectBox)
            {
                characterSelectBox.SetTarget(selectBoxPovit);
            }
        }

        protected virtual void InitSelectBox(CharacterSelectBoxV2 selectBox)
        {
            
        }

        public void CloseSelectBox()
        {
            if (GenericData == null) return;
            SelectBox.CloseSelectBox(GenericData);
        }

        /// <summary>
        /// Reused buffer: each call clears and refills it, so a returned list is only valid until
        /// the next call.
        /// </summary>
        readonly List<CharacterEntity> characterPool = new List<CharacterEntity>();
        protected virtual IReadOnlyList<CharacterEntity> GetCharacterPool()
        {
            characterPool.Clear();
            
            // The pool is the suitable group, minus current members, minus characters whose
            // CheckCondition result is false. The pooled HashSet is returned when the scope is
            // disposed.
            var suitCharacters = CharacterFinder.GetSuitableGroup(GenericData.SuitableGroupType);
            
            using var scope = CollectionPool.GetHashSetScope<CharacterEntity>(out var allOwner);
            allOwner.AddRange(GenericData.GetMembers());
            var condition = GenericData.GetOfferCondition();
            foreach (var suitCharacter in suitCharacters)
            {
                if (allOwner.Contains(suitCharacter))
                {
                    continue;
                }
                if (condition == null || condition.CheckCondition(suitCharacter).Item1)
                {
                    characterPool.Add(suitCharacter);
                }
            }
            
            return characterPool;
        }

        /// <summary>
        /// No-op in the base class. Select box choices and drag drops both end here, so subclasses
        /// put the real assignment in this method.
        /// </summary>
        protected virtual void PutCharacters(IReadOnlyList<CharacterEntity> characterEntities)
        {
        }

        protected void OnBoxSelectCharacters(
            IReadOnlyList<CharacterEntity> characterEntities)
        {
            PutCharacters(characterEntities);
        }
        #endregion
        
        #region 人才引进
        protected virtual void OpenRecruitPanel()
        {
            // Only these three group types open a recruit panel; any other type does nothing.
            // RemoveListener before AddListener keeps exactly one close subscription if the same
            // panel comes back.
            switch (GenericData.SuitableGroupType)
            {
                case SuitableGroupType.Students:
                    recruitPanel = UI_Main.OpenStudentRecruitPanel();
                    recruitPanel.OnClose.RemoveListener(OnRecruitPanellClose);
                    recruitPanel.OnClose.AddListener(OnRecruitPanellClose);
                    break;
                case SuitableGroupType.Teachers:
                    recruitPanel = UI_Main.OpenTeacherRecruitPanel();
                    recruitPanel.OnClose.RemoveListener(OnRecruitPanellClose);
                    recruitPanel.OnClose.AddListener(OnRecruitPanellClose);
                    break;
                case SuitableGroupType.OtherStaff:
                    recruitPanel = UI_Main.OpenOtherStaffRecruitPanel();
                    recruitPanel.OnClose.RemoveListener(OnRecruitPanellClose);
                    recruitPanel.OnClose.AddListener(OnRecruitPanellClose);
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes first. After a 0.01 s delay, and only if this object and the slot's
        /// organization still exist, it selects the organization on the map, shows the crew page
        /// and reopens the select box.
        /// </summary>
        void OnRecruitPanellClose()
        {
            recruitPanel.OnClose.RemoveListener(OnRecruitPanellClose);
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.01f, true, () =>
            {
                if (this.gameObject && GenericData != null && GenericData.Organization != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(GenericData.Organization);
                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
                    OpenSelectBox();
                }
            });
            
        }
        #endregion
        
        bool ICommonUIElementContainer.ShowBroadcastWhenCanNotPut => true;

        (bool, string) ICommonUIElementContainer.GetPutable(IPutableComponent contents)
        {
            // Reasons collect in a pooled builder. A refusal returns the collected text, which can
            // be empty, for example when the data has an unknown type.
            using var scope = StringUtility.TakeStringBuilderScope(out var sb);
            if (CanPutable(contents, sb))
            {
                return (true, null);
            }
            else
            {
                return (false, sb.ToString());
            }
        }

        void ICommonUIElementContainer.AddElements(IList<IPutableComponent> contents)
        {
            // Drops are flattened: groups add all their members and single cells add their
            // character. Other data is ignored, and no CanPutable filtering happens here, so
            // PutCharacters decides what is actually assigned.
            using var scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>(out var characterEntities);
            for (int i = 0; i < contents.Count; i++)
            {
                var putableComponent = contents[i];
                var data = putableComponent.GetDataObject();
                if (data is CharacterEntity characterEntity)
                {
                    characterEntities.Add(characterEntity);
                }
                else if (data is IViewData<CharacterEntity> cellData)
                {
                    if (cellData.IsGroup)
                    {
                        characterEntities.AddRange(cellData.Datas);
                    }
                    else
                    {
                        characterEntities.Add(cellData.Data);
                    }
                }
            }
            PutCharacters(characterEntities);
        }
    }
}
