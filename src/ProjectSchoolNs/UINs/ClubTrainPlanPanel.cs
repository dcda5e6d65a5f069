/*
 * The training plan panel for a club's courts. OnInit makes, per court, a pooled formation tab
 * element, a ClubFormationPlaner component on this GameObject and a scene-space ClubCourtTitle. It
 * first destroys the planers and titles from any earlier init, then selects and focuses a court.
 * The planers and tab titles are kept in dictionaries keyed by court. The substitute grid lists
 * members with no training position, plus optionally those who have one. Clicking a card drops the
 * student into the first empty strategy point of the current planer. EditStaff opens a
 * multi-selector whose result rewrites the member job slot, then refreshes the substitutes and
 * every planer. The build button closes the panel and starts editing the club facility.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{

    public class ClubTrainPlanPanel : ClubCharacterPlanPanel
    {
        [SerializeField] Button buildMode;
        public TabControl FormationTabControl;
        public RectTransform formationContainer;
        public ClubFormationUIElement formationElementPrefab;
        public Button editStaff;
        public Button editStaff2;
        /// <summary>
        /// Scene-layer title objects, one per court. They are destroyed and rebuilt on each OnInit,
        /// and destroyed again in OnDestroy.
        /// </summary>
        readonly List<ClubCourtTitle> courtTitles = new List<ClubCourtTitle>();
        /// <summary>
        /// Maps a court to the TabTitle on its formation element. Entries are overwritten on each
        /// OnInit.
        /// </summary>
        Dictionary<IClubCourt, TabTitle> tabTitles = new Dictionary<IClubCourt, TabTitle>();
        /// <summary>
        /// Planer components added to this GameObject. On each OnInit they are destroyed and
        /// replaced one per court.
        /// </summary>
        Dictionary<IClubCourt, ClubFormationPlaner> planerDic = new Dictionary<IClubCourt, ClubFormationPlaner>();
        /// <summary>
        /// Created on the first OnInit only. The container's children are cleared just before, so
        /// leftover children never mix with pooled elements.
        /// </summary>
        private SimpleElementContainer<ClubFormationUIElement> formationElementPool;

        /// <summary>
        /// Null when no court is selected, or when the selected court has no planer in planerDic.
        /// </summary>
        public override ClubFormationPlaner CurClubFormationPlaner
        {
            get
            {
                if (CurrentSelectCourt!=null)
                {
                    return planerDic.GetValueOrDefault(CurrentSelectCourt);
                }
                return null;
            }
           
        }

        /// <summary>
        /// Appends to the caller's list without clearing it.
        /// </summary>
        public override void GetAllClubFormationPlaner(List<ClubFormationPlaner> clubFormationPlaners)
        {
            clubFormationPlaners.AddRange(planerDic.Values);
        }

        protected override void Awake()
        {
            base.Awake();
            characterSelectGridView.SetCellComponentPrefab(ballGameCharacterCardPrefab);
            buildMode.onClick.AddListener(GoToBuildMode);
            characterSelectGridView.OnClickItem += OnClickItem;
            if (editStaff)
            {
                editStaff.onClick.AddListener(EditStaff);
            }
            if (editStaff2)
            {
                editStaff2.onClick.AddListener(EditStaff);
            }
        }

        /// <summary>
        /// Sets the static viewclub for the ability cards while the selector is open. The cancel
        /// handler sets it back to null.
        /// </summary>
        public void EditStaff()
        {
            CharacterClubAbilityCard_DynPPT.viewclub = club;
            var selectUI = Zennerix.ObjectTable.GetUIDataInstanceComponment<CharacterGroupSelecterV2>("CharacterGroupSelecterV2", UILayer.TopUI);
            List<Zennerix.CharacterSystem.CharacterEntity> selectedStudents = new List<Zennerix.CharacterSystem.CharacterEntity>(club.ClubWidget.memberJobslot.Characters);
            // Candidates are all students except current members and the captain, so the captain
            // can never be picked as a member here.
            var allStudentSet = Module<CharacterModule>.Instance.StudentSubModule.studentList.ToHashSet();
   
            // 移除已选角色
            foreach (var student in selectedStudents)
            {
                allStudentSet.Remove(student);
            }
          Zennerix.CharacterSystem.CharacterEntity captain = club.ClubWidget.captainJobSlot.GetMember();
            if (captain!=null)
            {
                allStudentSet.Remove(captain);
            }

            // 转换为列表并设置角色数据
            selectUI.SetData(
                allStudentSet.ToList(),
                selectedStudents,
                club.ClubWidget.memberJobslot.SelecterFilters,
                club.ClubWidget.memberJobslot.SelecterFilters,
                club.ClubWidget.memberJobslot.ClassifyType
            );

            selectUI.maxSelectCount = club.ClubWidget.memberJobslot.Capacity;
            // On apply, characters dropped from the selection are relieved first. SetupCharacter
            // then runs for every selected character, including ones already in the slot, before
            // the substitutes and all planers' slots are refreshed.
            selectUI.OnApply += (originalCharacter, selectedCharacter) =>
            {
                foreach (var character in originalCharacter)
                {
                    if (!selectedCharacter.Contains(character))
                    {
                        club.ClubWidget.memberJobslot.RelieveCharacter(character);
                    }
                }
                foreach (var item in selectedCharacter)
                {
                   club.ClubWidget.memberJobslot.SetupCharacter(item);
                }
                RefreshSubstitudes();
                var formations = planerDic.Values;
                foreach (var itemFormations in formations)
                {
                    itemFormations.RefreshCharacterSlots();
                }
               
            };
            UI_Main.Instance.PushState(selectUI);
            // Pushed as a UI state and moved to the last sibling so it draws above its siblings.
            selectUI.transform.SetAsLastSibling();
            selectUI.OnCancel += () =>
            {
                CharacterClubAbilityCard_DynPPT.viewclub = null;
            };
        }

        /// <summary>
        /// Ignores characters whose Job is not a Student. GetClubData is called with this panel's
        /// club before clubMember is read, and students who already hold a training position are
        /// skipped.
        /// </summary>
        private void OnClickItem(UnityEngine.EventSystems.PointerEventData pointereventdata, object data)
        {
            var character = data as Zennerix.CharacterSystem.CharacterEntity;
            if ((character.Job as Student) == null)
            {
                return;
            }
            var student = character.Job as Student;
            student.GetClubData(club);
            if (student.clubMember.hasTrainPos)
            {
                return;
            }
            // Uses the selected court's planer, or the first planer when no court is selected. If
            // the selected court has no planer, nothing happens.
            ClubFormationPlaner formationPlaner = null;
            if (CurrentSelectCourt != null)
            {
                if (planerDic.ContainsKey(CurrentSelectCourt))
                {
                    formationPlaner = planerDic[CurrentSelectCourt];
                }
            }
            else
            {
                if (planerDic.Any())
                {
                    formationPlaner = planerDic.First().Value;
                }
            }
            if (formationPlaner != null)
            {
                // The student fills the first point with no member student, the slots are
                // refreshed, and the loop stops after that single placement.
                foreach (var point in formationPlaner.StrategyPointInfos)
                {
                    if (point?.Member?.Student == null)
                    {
                        point.SetNewCharacterEntity(character.Job as Student);
                        formationPlaner.RefreshCharacterSlots();
                        return;
                    }
                }
            }
            
        }
        void GoToBuildMode()
        {
            // Closes this panel before entering facility build mode.
            Cancel();
            EditFacility();
        }
        void EditFacility()
        {
            if (!club.IsBuild)
            {
                return;
            }
            // Starts the organization builder on the club's map facility and switches the
            // furniture build panel to the especial UI type.
            GlobalToolsModule.organizationBuilder.StartBuild(club.ClubWidget.organization.MapFacility);
            UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(club.ClubWidget.organization.MapFacility, PlaceableBase.UIPanelType.especial);
        }

        protected override void OnInit()
        {
            base.OnInit();
            RefreshSubstitudes();
            if (formationElementPool == null)
            {
                Helpers.DestroyAllChild(formationContainer);
                // The factory instantiates new elements under formationContainer when the pool
                // runs short.
                formationElementPool = new SimpleElementContainer<ClubFormationUIElement>(() =>Instantiate(formationElementPrefab, formationContainer));
            }
            using (var scope=formationElementPool.InitVisibleElementByScope())
            {
                foreach (var court in club.ClubWidget.Courts)
                {
                    var ele = scope.TakeOne();
                    ele.SetData(court);
                    ele.planPanel = this;
                    if (ele.TryGetComponent<TabTitle>(out var title))
                    {
                        tabTitles[court] = title;
                        // Opening a tab runs its element's Focus.
                        title.Events.OnOpened.AddListener(ele.Focus);
                        FormationTabControl.AddTabTitle(title);
                    }
                }
                // Clears the shared static temppoints list before any new planer is built.
                ClubFormationPlaner.temppoints.Clear();
                foreach (var oldPlaner in planerDic.Values)
                {
                    Destroy(oldPlaner);
                }
                planerDic.Clear();
                foreach (var oldCourtTitle in courtTitles)
                {
                    Helpers.DestroySelf(oldCourtTitle.gameObject);
                }
                courtTitles.Clear();
                foreach (var court in club.ClubWidget.Courts)
                {
                    var planer = gameObject.AddComponent<ClubFormationPlaner>();
                    planer.Init(club.ClubWidget, this);
                    planer.SetCourt(court);
                    planerDic.Add(court, planer);
                    var courtTitle = Zennerix.ObjectTable.GetUIDataInstanceComponment<ClubCourtTitle>("", UILayer.SceneUI);
                    courtTitle.SetData(court);
                    courtTitles.Add(courtTitle);
                }
                // With no court selected yet, the first court becomes the default. A club with no
                // courts leaves it null.
                if (CurrentSelectCourt==null)
                {
                    if (club.ClubWidget.Courts.Any())
                    {
                        CurrentSelectCourt = club.ClubWidget.Courts[0];
                    }
                }
                if (CurrentSelectCourt != null)
                {
                    if (tabTitles.TryGetValue(CurrentSelectCourt, out var formationTabTitle))
                    {
                        if (formationTabTitle.IsOn)
                        {
                            // The tab is already on, so OnOpened is invoked directly to run the
                            // element's Focus instead of selecting the tab again.
                            formationTabTitle.Events.OnOpened.Invoke();
                        }
                        else
                        {
                            FormationTabControl.SelectTab(formationTabTitle);
                        }
                    }
                    else
                    {
                        // If the court has no tab title, the camera focuses its furniture instead.
                        CurrentSelectCourt.CurrentFurniture.Focus(0.1f);
                    }

                }
                else
                {
                    // With no court at all, the camera focuses the club organization.
                    club.ClubWidget.organization.Focus(0.1f);
                }
                Module<CameraModule>.Instance.MainControl.SetZoom(2);
            }
        }

        /// <summary>
        /// Besides the base cleanup, destroys the scene court titles and selects the club
        /// organization on the map.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (var courtTitle in courtTitles)
            {
                Helpers.DestroySelf(courtTitle.gameObject);
            }
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(club.ClubWidget.organization);
        }
        /// <summary>
        /// Adds members with no training position first, ordered by sortFunc descending. With
        /// showallStaff on, it then appends members who have a position, sorted the same way. For
        /// example, A (no position), B (position), C (no position) gives A, C, then B only when the
        /// toggle is on.
        /// </summary>
        public override void RefreshSubstitudes()
        {
            characterEntities.Clear();
            foreach (ClubMember member in club.ClubWidget.MemberDict.Values.OrderByDescending(sortFunc))
            {
                if (member.Student != null&&!member.hasTrainPos)
                {
                    characterEntities.Add(member.Student.CharacterEntity);
                }
            }
            if (showallStaff.isOn)
            {
                foreach (ClubMember member in club.ClubWidget.MemberDict.Values.OrderByDescending(sortFunc))
                {
                    if (member.Student != null && member.hasTrainPos)
                    {
                        characterEntities.Add(member.Student.CharacterEntity);
                    }
                }
            }
            emptyMark.gameObject.SetActive(characterEntities.Count == 0);
            characterSelectGridView.UpdateContents(characterEntities);
        }
    }
}
