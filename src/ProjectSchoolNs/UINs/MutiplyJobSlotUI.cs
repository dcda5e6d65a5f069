/*
 * Specializes the job slot UI for a MutiplyJobSlot, whose members are shown in a
 * CharacterTableBox. A refresh resizes the element to the slot's UI height, titles the table with
 * the member count and, when the capacity is not -1, the capacity, then lists the characters.
 * Assignment goes through PutCharacters, which sets up each character, refreshes the view, marks
 * the new cards and hands their on-screen positions to the character talk module. An edit button
 * opens a multi-selector whose result is compared with the current members. A right click on the
 * panel offers to relieve everyone, and clicks on table rows focus, open the box or relieve a
 * character. DisallowEdit blocks menus and row clicks and disables both buttons.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class MutiplyJobSlotUI:JobSlotUI<MutiplyJobSlot>
    {
        /// <summary>
        /// Table that lists the slot's characters; it is initialized lazily in RefreshUI.
        /// </summary>
        [SerializeField] private CharacterTableBox tableBox;
        public CharacterTableBox TableBox => tableBox;
        [SerializeField] protected Button editButton;

        #region 生命周期
        protected override void Awake()
        {
            base.Awake();
            // A Unity Button's onClick reacts only to the left button, so right clicks are caught
            // through this proxy. Left clicks still open the select box through the base listener.
            panelButton.GetOrAddComponent<PointerClickProxy>().OnPointerClick = ClickUI;
            editButton.onClick.AddListener(ClickEdit);
        }

        #endregion


        private void ClickUI(PointerEventData pointerEventData)
        {
            if(GenericData.DisallowEdit) return;
            
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                ShowMenu();
            }
        }

        /// <summary>
        /// The recruit button is enabled only for boxes created by this element, because
        /// InitSelectBox runs only on creation.
        /// </summary>
        protected override void InitSelectBox(CharacterSelectBoxV2 selectBox)
        {
            base.InitSelectBox(selectBox);
            selectBox.OnClickRecruit += OnClickRecruit;
            selectBox.ShowRecruitBtn = true;
        }

        /// <summary>
        /// Clears the map selection first. All is sent to the student panel and AllStaff to the
        /// other-staff panel. Unlike the base recruit path, no close callback reopens the box.
        /// </summary>
        private void OnClickRecruit()
        {
            if (GenericData == null)
            {
                return;
            }
            var job = GenericData;
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
            switch (job.SuitableGroupType)
            {
                case SuitableGroupType.All:
                    UI_Main.OpenStudentRecruitPanel();
                    break;
                case SuitableGroupType.Students:
                    UI_Main.OpenStudentRecruitPanel();
                    break;
                case SuitableGroupType.Teachers:
                    UI_Main.OpenTeacherRecruitPanel();
                    break;
                case SuitableGroupType.OtherStaff:
                    UI_Main.OpenOtherStaffRecruitPanel();
                    break;
                case SuitableGroupType.AllStaff:
                    UI_Main.OpenOtherStaffRecruitPanel();
                    break;
            }
        }

        #region 菜单
        private void ShowMenu()
        {
            // The menu only appears when the slot has members; its single entry relieves them all
            // and plays the drop sound.
            if (GenericData.MemberCount <= 0)
            {
                return;
            }
            CommonUIMenu.NewMenu(Framework.I18nMgr.GetText("职务变更"), new[]
            {
                CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement("congeIcon",
                    Framework.I18nMgr.GetText("全部解任"),
                    () =>
                    {
                        GenericData.RelieveAllCharacter();
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
                    })
            },"CommonUIMenu");
        }
        #endregion

        #region 多选择器
        private void ClickEdit()
        {
            // Only one selector is created while this field holds one; further edit clicks do
            // nothing.
            if (selecter != null)
            {
                return;
            }

            selecter = ObjectTable
                    .GetUIDataInstanceComponment<CharacterGroupSelecterV2>(
                        nameof(CharacterGroupSelecterV2),
                        UILayer.MiddleUI,
                        null);

            var allCharacters = CharacterFinder.GetSuitableGroup(GenericData.SuitableGroupType);

            // The selector gets every suitable character, the slot's current members, and the
            // filters and classify type for its lists.
            selecter.SetData(allCharacters, GenericData.Characters, 
                    GenericData.SelecterFilters,
                    GenericData.CurrentFilters,
                    GenericData.ClassifyType);
            
            selecter.OnApply += OnApplyEdit;
            
            selecter.OpenPanel();
        }

        /// <summary>
        /// targetSet starts as the chosen list, and removing each current member from it leaves
        /// only newcomers. Members it did not contain go to needDel. For example, current {A,B} and
        /// target {B,C} give needDel {A} and newcomers {C}.
        /// </summary>
        private void OnApplyEdit(List<CharacterEntity> orignal, List<CharacterEntity> target)
        {
            var targetSet = target.ToPoolHashSet();

            var needDel = CollectionPool.GetHashSet<CharacterEntity>();
            foreach (var cs in GenericData.Characters)
            {
                if (targetSet.Remove(cs) == false)
                {
                    needDel.Add(cs);
                }
            }

            foreach (var cs in needDel)
            {
                GenericData.RelieveCharacter(cs);
            }

            foreach (var cs in targetSet)
            {
                // Before setup, a newcomer is relieved from its existing organization of the same
                // job kind: Main, Club, or Dorm, which uses SubOrganization.
                switch (GenericData.type)
                {
                    case JobNumber.Main:
                        cs.CharacterInfo.Job.MainOrganization
                            ?.RelieveCharacter(cs);
                        break;
                        case JobNumber.Club:
                            cs.CharacterInfo.Job.ClubOrganization
                                ?.RelieveCharacter(cs);
                        break;
                    case JobNumber.Dorm:
                        cs.CharacterInfo.Job.SubOrganization
                            ?.RelieveCharacter(cs);
                        break;
                }
                
                GenericData.SetupCharacter(cs, false);
            }

            // These pooled sets were taken without scopes, so they are returned by hand here.
            CollectionPool.Recycle(targetSet);
            CollectionPool.Recycle(needDel);
        }
        #endregion

        #region 数据变化
        protected override void BeforeChangeData(MutiplyJobSlot oldData)
        {
            base.BeforeChangeData(oldData);
            // Closes the box tied to the previous slot, so an open box never keeps pointing at
            // data this element no longer shows.
            if (oldData != null)
            {
                SelectBox.CloseSelectBox(oldData);
            }
        }

        protected override void RefreshUI(MutiplyJobSlot data)
        {
            base.RefreshUI(data);
            if (data == null) return;
            var job = data;
            var rectTransform = transform as RectTransform;
            var size = rectTransform.sizeDelta;
            // The element's height comes from the slot data; the width is left unchanged.
            size.y = data.UIheight;
            rectTransform.sizeDelta = size;

            editButton.interactable = !job.DisallowEdit;
            panelButton.interactable = !job.DisallowEdit;
            
            // Initialized only once, so OnClickItem is subscribed a single time.
            if (tableBox.IsInited == false)
            {
                tableBox.Init(job.CurrentFilters);
                tableBox.ListView.OnClickItem += OnClickItem;
            }

            string currentTitle = null;
            // Capacity -1 shows only the count. Otherwise, for example, 5 members with capacity 4
            // give "5/4", coloured with the bad key colour because it is over the limit.
            if (job.Capacity != -1)
            {
                string stateStr = $"{job.MemberCount}/{job.Capacity}";
                if (job.MemberCount > job.Capacity)
                {
                    stateStr = stateStr.ColorRichText(
                        ColorPlatteUtil.GlobalTable.KeyColor_bad);
                }
                currentTitle = job.GetJobSlotName() + "(" + 
                               Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", stateStr) + ")";
            }
            else
            {
                currentTitle = job.GetJobSlotName() + "(" + 
                               Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", job.MemberCount) + ")";
            }
            tableBox.UpdateTitle(currentTitle);
        
            tableBox.UpdateData(job.Characters, true);
        }

        /// <summary>
        /// Group rows are ignored. A left double click closes the box, focuses the character and
        /// selects it on the map. A single left click opens the box. Any other button relieves the
        /// character, refreshes the box and reopens it.
        /// </summary>
        void OnClickItem(PointerEventData pointerEventData, IViewData<CharacterEntity> data)
        {
            if(GenericData.DisallowEdit) return;
            if (data.IsGroup) return;
            if (pointerEventData.button == PointerEventData.InputButton.Left)
            {
                if (pointerEventData.clickCount >= 2)
                {
                    SelectBox.CloseSelectBox(GenericData);
                    data.Data.Focus(0.1f);
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(data.Data);
                }
                else
                {
                    OpenSelectBox();
                }
            }
            else
            {
                GenericData.RelieveCharacter(data.Data);
                SelectBox.RefreshSelectBox(GenericData);
                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
                
                OpenSelectBox();
            }
        }
        #endregion

        protected override void PutCharacters(IReadOnlyList<CharacterEntity> characterEntities)
        {
            // An empty list returns before any sound or refresh.
            if (characterEntities.Count <= 0) return;

            using var cs = CollectionPool.GetCollectionScope<List<CharacterEntity>>(out var allPutedCharacters);

            for (int i = 0; i < characterEntities.Count; i++)
            {
                var characterEntity = characterEntities[i];
                // Only characters for which SetupCharacter returns true count as placed.
                if (GenericData.SetupCharacter(characterEntity, false))
                {
                    allPutedCharacters.Add(characterEntity);
                }
            }
        
            if (allPutedCharacters.Count <= 0)
            {
                // When nothing was placed, a tip appears only if the slot has a positive capacity
                // and is full; otherwise it fails silently.
                if (GenericData.Capacity > 0 && GenericData.MemberCount >= GenericData.Capacity)
                {
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("无法分配，已达人员上限"));
                }
                return;
            }
        
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Panels/Drop");
            
            SelectBox.RefreshSelectBox(GenericData);
            
            // Redraws first, so the new members are in the list before it scrolls and before their
            // cells are looked up.
            RefreshUI();
            tableBox.ListView.ScrollToLast();

            if (allPutedCharacters.Count <= 0) return;
            // Each placed character whose cell is found gets its card marked as new.
            foreach (var characterEntity in allPutedCharacters)
            {
                if(tableBox.TryGetListViewCell<CharacterListViewCellProxy>(characterEntity, out var cell))
                    cell.CharacterCard.SetNewCharacter();
            }

            using var recordScope = CollectionPool.GetCollectionScope<List<(CharacterEntity, I_FollowableTarget)>>(
                out var characterTalkData);
            foreach (var characterEntity in allPutedCharacters)
            {
                if (tableBox && tableBox.TryGetListViewCell<CharacterListViewCellProxy>(characterEntity, out var cell))
                {
                    // The position is read later through this function. If the table or the cell
                    // is gone by then, it returns the far-off point (-10000, -10000, -10000).
                    characterTalkData.Add((characterEntity, 
                        new FuncAgent(() => tableBox && tableBox.
                                                        TryGetListViewCell<CharacterListViewCellProxy>(
                                                            characterEntity, out var targetCell) 
                            ? targetCell.transform.position 
                            : new Vector3(-10000, -10000, -10000), true)));
                }
            }

            if (characterTalkData.Count > 0)
            {
                // Called only when at least one placed character has a visible cell.
                Module<CharacterTalkModule>.Instance.PutCharactersToUI(this, characterTalkData);
            }
        }

    }
}
