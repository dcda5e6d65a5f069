/*
 * Shows one layer of a class timetable slot as a clickable cell: the course name, icon and
 * colours, a teacher picker, a facility picker, lock and past states and red-point badges. Awake
 * hooks the two pickers to this cell's callbacks. Opening either picker runs SelectCourseSlot,
 * which scans the same slot number in every class's plan and fills three occupancy maps. Those
 * maps then label the candidate cards and decide whether picking a teacher or facility goes
 * straight through, asks to force it, or is refused. RefreshUI renders the whole cell, and
 * LessonModule slot events trigger partial refreshes while the cell is enabled.
 */
using System.Collections.Generic;
using static FrameworkNs.Framework;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs{
    public class LessonCell: DataUIBase<LessonSlot.Layer> ,I_Tipsable, IPointerClickHandler
    {
        [SerializeField]
        private Image TypeBG;
        [SerializeField]
        private Image background;
        [SerializeField]
        private GameObject lockImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI courseName; 
        [SerializeField]
        private Image courseIcon; 
        public SingleCharacterSlotUI teacherSlot;
        public UI_FacilitySlot facilitySlot ;
        
        [SerializeField]
        private Image teacherTypeIcon ;
        [SerializeField]
        private Image facilityTypeIcon ;
        
        [SerializeField]
        private GameObject infoGroup;

        [SerializeField]
        private GameObject pastGo;

        [SerializeField] 
        private Color normalColor;
        [SerializeField] 
        private Color otherLessonColor;

        /// <summary>
        /// 课程底色
        /// </summary>
        [SerializeField] 
        private Image conent;
        [SerializeField]
        private UnityExtensions.Tween.TweenPlayer showTween;

        public HighlightUIElement teacherHighlight;
        public HighlightUIElement facilityHighlight;
        
        public GameObject highlightDrag;
        public GameObject highlightFx;
        public CanvasGroup CanvasGroup;
        
        [SerializeField]
        private RedPointDisplay slotRedPointDisplay;
        [SerializeField]
        private RedPointDisplay teacherRedPointDisplay;
        [SerializeField]
        private RedPointDisplay facilityRedPointDisplay;

        /// <summary>
        /// Occupancy maps for the slot number being edited. They stay null until a picker is first
        /// opened, so readers use null-conditional access. Each wonder's list is taken from
        /// CollectionPool and must be recycled before the map is cleared or dropped.
        /// </summary>
        private Dictionary<CharacterEntity, Class> occupyTeacherV2;
        private Dictionary<MapFacility, Class> occupyMapFacilityV2;
        private Dictionary<Wonder, List<Class>> occupyWonderDictV2;

        /// <summary>
        /// Wires the picker callbacks once. Both pickers rebuild the occupancy maps through
        /// SelectCourseSlot before they list candidates, so the card annotations below read fresh
        /// data.
        /// </summary>
        private void Awake()
        {
            transform.localScale = Vector3.one;
            teacherSlot.onOpenSelectList = SelectCourseSlot;
            teacherSlot.OnGetCharacters = OnGetCharacters;
            teacherSlot.OnSelectBoxAfterUpdateContent = OnSetTeahcerData;
            teacherSlot.SetCallback(OnChangeTeacher);
            teacherSlot.OnAfterCreateSelectBox = this.OnAfterCreateSelectBox;
            // Teaching tips are shown only for characters whose job is Teacher and only when the
            // slot belongs to a plan; otherwise the handler adds nothing.
            teacherSlot.onShowCharacterTips += character =>
            {
                Teacher teacher = character.Job as Teacher;
                if (teacher == null)
                {
                    return;
                }

                if (!GenericData.LessonSlot.TryGetPlan(out var plan))
                {
                    return;
                }

                CharacterTips.Instance.characterUIInfoHq.teacherTeachTips.SetData(teacher, plan);
            };
            
            facilitySlot.OnOpenSelectList = SelectCourseSlot;
            facilitySlot.OnSetData = OnSetFacilitySlotData;
            facilitySlot.OnGetFacilityName = OnGetFacilityName;
            facilitySlot.SetCallback(GetFacility,OnChangeFacility);
        }

        /// <summary>
        /// Subscriptions are balanced in OnDisable, so a hidden cell ignores slot changes until it
        /// is enabled again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            FrameworkNs.Module<LessonModule>.Instance.OnSlotTeacherChanged += OnTeacherChanged;
            FrameworkNs.Module<LessonModule>.Instance.OnSlotFacilityChanged += OnFacilityChanged;
        }

        protected override void OnDisable()
        {
            FrameworkNs.Module<LessonModule>.Instance.OnSlotTeacherChanged -= OnTeacherChanged;
            FrameworkNs.Module<LessonModule>.Instance.OnSlotFacilityChanged -= OnFacilityChanged;
            base.OnDisable();
        }

        private void OnAfterCreateSelectBox(CharacterSelectBoxV2 obj)
        {
            obj.TableBox.AllowDrag = false;
        }

        /// <summary>
        /// Teacher ability cards get the class the candidate already teaches at this slot number
        /// (null if free or if the map is unbuilt) plus the course's certificates. Other card types
        /// get only the character.
        /// </summary>
        private void OnSetTeahcerData(CharacterListViewCellProxy characterCard, CharacterEntity characterEntity)
        {
            if (characterCard.CharacterCard is TeacherAbilityCard card)
            {
                Class course = null;
                occupyTeacherV2?.TryGetValue(characterEntity, out course);
                card.SetData(characterEntity, GenericData.LessonSlot.CurClass, course);
                card.SetCertificates(GetCourse().Certificate);
            }
            else
            {
                characterCard.CharacterCard.SetData(characterEntity);
            }
        }

        private void OnSetFacilitySlotData(FacilityCard facilityCard, MapFacility mapFacility)
        {
            if (mapFacility == null)
            {
                return;
            }

            // A facility whose organization is registered as a wonder is shown with the whole list
            // of classes sharing it. Any other facility is shown with the single class holding it.
            if (mapFacility.organization != null
                && FrameworkNs.Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(mapFacility.organization.Id, out var wonder))
            {
                List<Class> modules = null;
                occupyWonderDictV2?.TryGetValue(wonder, out modules);
                facilityCard.SetData(wonder, GenericData.LessonSlot.CurClass, modules);

            }
            else
            {
                Class course = null;
                occupyMapFacilityV2?.TryGetValue(mapFacility, out course);
                facilityCard.SetData(mapFacility, GenericData.LessonSlot.CurClass, course);
            }
        }

        /// <summary>
        /// Fills the list handed in by the teacher picker with teachers that LessonModule accepts
        /// for this layer and its course.
        /// </summary>
        private void OnGetCharacters(List<CharacterEntity> characterEntities)
        {
            FrameworkNs.Module<LessonModule>.Instance.FindCanUsedTeacherByLessonSlot(GenericData, GenericData.GetPreviewOrCourse(), characterEntities, true);
        }

        private void GetFacility(List<MapFacility> mapFacilities)
        {
            FrameworkNs.Module<LessonModule>.Instance.FindCanUseFacilityByLessonSlot(GenericData,
                GenericData.GetPreviewOrCourse(), mapFacilities, true);
        }


        /// <summary>
        /// Resolves a facility pick in three ways. If an ordinary facility is held by a class, it
        /// shows a tip when it is already this layer's facility, or else asks before
        /// force-assigning with CleanSetFacility. A wonder used by four or more classes is refused
        /// as full; one used by three still accepts this class. Any other pick is assigned
        /// directly.
        /// </summary>
        private void OnChangeFacility(MapFacility facility)
        {
            if (occupyMapFacilityV2 != null  && occupyMapFacilityV2.TryGetValue(facility, out Class course))
            {

                if (facility == GenericData.GetFacility())
                {
                    UIManager.Instance.ShowTips(I18nMgr.GetText("已安排在此设施授课"));
                    return;
                }
                string msg = I18nMgr.GetText("设施已被占用");
                string title = I18nMgr.GetText("是否强制安排此设施？");
                CommonMessageBox.NewBox(msg, title, (Sprite)null,
                    new []
                    {
                        CommonButton.NewConfirmConfig(() =>
                        {
                            // Unity's overloaded null test: the message box can be confirmed after
                            // this cell is destroyed, and then nothing is done.
                            if (!this) return;
                            FrameworkNs.Module<LessonModule>.Instance.CleanSetFacility(GenericData, facility);
                            RefreshFacilitySlot(GetCourse());
                            facilitySlot.CloseSelectBox();
                        }),
                        CommonButton.NewCancelConfig()
                    }, false);
                
                return;
            }

            if (occupyWonderDictV2 != null && facility.organization != null  && FrameworkNs.Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(facility.organization.Id, out Wonder wonder)
                && occupyWonderDictV2.TryGetValue(wonder, out var courses))
            {
                if (facility == GenericData.GetFacility())
                {
                    UIManager.Instance.ShowTips(I18nMgr.GetText("已安排在此设施授课"));
                    return;
                }

                if (courses.Count >=4)
                {
                    UIManager.Instance.ShowTips(I18nMgr.GetText("设施已满"));
                    return;
                }
                
            }
            
            // Free facilities and wonders with room reach this point.
            GenericData.SetFacility(facility, true);
            RefreshFacilitySlot(GetCourse());
            facilitySlot.CloseSelectBox();
        }

        /// <summary>
        /// Picking the current teacher again only shows a tip. Otherwise the user chooses between
        /// replacing the teacher across the plan and replacing it for this lesson only.
        /// </summary>
        private void OnChangeTeacher(CharacterEntity newTeacher)
        {
            if (newTeacher == GenericData.GetTeacher())
            {
                UIManager.Instance.ShowTips(I18nMgr.GetText("已安排该老师在此授课"));
                return;
            }
            CommonMessageBox.NewBox(I18nMgr.GetText("替换教师"), I18nMgr.GetText("是否替换所有该教师"), null, new[]
            {
                new CommonButton.CommonButtonConfig(I18nMgr.GetText("全部替换"), () =>
                {
                    if (!GenericData.LessonSlot.TryGetPlan(out var plan))
                    {
                        return;
                    }

                    // If the new teacher conflicts in any slot's active layer, a second prompt
                    // asks how to treat conflicts. If none conflict, the replacement is forced
                    // directly, since there is nothing to skip.
                    foreach (var lessonSlot in plan.LessonSlots)
                    {
                        if (ClassLessonPlan.CheckTeacherConflict(newTeacher, lessonSlot.ActiveLayer))
                        {
                            ChangeAllTeacherButConflict(newTeacher);
                            return;
                        }
                    }
                    ReplaceAll(newTeacher, true);
                }),
                new CommonButton.CommonButtonConfig(I18nMgr.GetText("只替换这节课"), () =>
                {
                    ChangeTeacherSingle(newTeacher);
                })
            });
        }

        private void ChangeAllTeacherButConflict(CharacterEntity newTeacher)
        {
            CommonMessageBox.NewBox(I18nMgr.GetText("替换教师"), I18nMgr.GetText("该老师在别的班里被占用"), null, new[]
            {
                new CommonButton.CommonButtonConfig(I18nMgr.GetText("强制替换所有"), () => {
                    ReplaceAll(newTeacher, true);
                }),
                new CommonButton.CommonButtonConfig(I18nMgr.GetText("只替换可替换的"), () => {
                    ReplaceAll(newTeacher, false);
                })
            });
        }

        /// <summary>
        /// Swaps this layer's designated teacher for the new one throughout the plan. The force
        /// flag comes from the button chosen and is passed straight to the plan's ReplaceAll, which
        /// decides how conflicting slots are handled.
        /// </summary>
        private void ReplaceAll(CharacterEntity newTeacher, bool force)
        {
            if (!GenericData.LessonSlot.TryGetPlan(out var plan))
            {
                return;
            }
            CharacterEntity oldTeacher = GenericData.DesignatedTeacher;
            plan.ReplaceAll(oldTeacher, newTeacher, force);
            RefreshTeacherSlot(GetCourse());
        }

        private void ChangeTeacherSingle(CharacterEntity newTeacher)
        {
            var layer = GenericData;
            // Puts the layer's current teacher back into the slot first, so the picker still shows
            // the old teacher while a confirmation is pending or after it is cancelled.
            teacherSlot.currentCharacter = layer.GetTeacher();
            // Depends on the occupancy map built when the picker opened. If the new teacher
            // teaches another class at this slot number, the class-dean case is refused outright,
            // and any other case needs a confirmation whose cancel restores the slot display.
            if (occupyTeacherV2 != null && occupyTeacherV2.TryGetValue(newTeacher, out var course))
            {
                var lessonSlot = FrameworkNs.Module<LessonModule>.Instance.GetClassLessonPlanFromClass(course);
                if (lessonSlot.LessonSlots[layer.LessonSlot.SlotNumber].ActiveLayer.CourseTeacherType == CourseTeacherType.classDean)
                {
                   UIManager.Instance.ShowTips(I18nMgr.GetText("此教师在别处以班主任身份授课，无法替换"));
                   RefreshTeacherSlot();
                    return;
                }
                
                string title = I18nMgr.GetText("授课老师已被占用") + "\n" +I18nMgr.GetText("是否强制替换这名教师在此授课？");
                CommonMessageBox.NewBox(I18nMgr.GetText("替换教师"), title, null, new []{ CommonButton.NewConfirmConfig(ChangeTeacher), CommonButton.NewCancelConfig(RefreshTeacherSlot)});
                return;
            }

            ChangeTeacher();

            // Shared tail for the direct path and the confirmed path: CleanSetTeacher assigns the
            // teacher, then the slot is redrawn and the picker closed.
            void ChangeTeacher()
            {
                FrameworkNs.Module<LessonModule>.Instance.CleanSetTeacher(layer, newTeacher);
                RefreshTeacherSlot();
                teacherSlot.CloseSelectBox();
            }
        }
        
        /// <summary>
        /// Layer index 1 gets the alternate tint and every other index the normal tint. Past
        /// lessons are drawn at half opacity with the past marker shown. Nothing changes when
        /// conent is unassigned, and a CanvasGroup is expected on it.
        /// </summary>
        public void SetIsPast(bool isPast)
        {
            if (conent)
            {
                if (GenericData.LayerIndex == 1) 
                {
                    conent.color = otherLessonColor;
                }
                else 
                {
                    conent.color = normalColor;
                }
               
                conent.GetComponent<CanvasGroup>().alpha = isPast ?.5f : 1;
                pastGo.SetActive(isPast);
            }
        }

        /// <summary>
        /// Module events fire for every slot, so only events for the exact LessonSlot behind this
        /// layer are handled.
        /// </summary>
        private void OnTeacherChanged(LessonSlot obj)
        {
            if (GenericData?.LessonSlot == null || GenericData.LessonSlot != obj)
            {
                return;
            }
            var course = GetCourse();
            RefreshTeacherSlot(course);
            RefreshLessonSlotState(course);
        }
        private void OnFacilityChanged(LessonSlot obj)
        {
            if (GenericData?.LessonSlot == null || GenericData.LessonSlot != obj)
            {
                return;
            }
            var course = GetCourse();
            RefreshFacilitySlot(course);
        }

        /// <summary>
        /// Returns pooled wonder lists to the pool before the maps are cleared and released.
        /// </summary>
        private void OnDestroy()
        {
            if (occupyWonderDictV2 != null)
            {
                foreach (var (_, modules) in occupyWonderDictV2)
                {
                    modules.Recycle();
                }
                occupyWonderDictV2.Clear();
            }
            occupyMapFacilityV2?.Clear();
            occupyTeacherV2?.Clear();
            occupyWonderDictV2 = null;
            occupyMapFacilityV2 = null;
            occupyTeacherV2 = null;
        }

        /// <summary>
        /// Rebuilds occupancy for this slot number across every class in the organization, reading
        /// each class's active layer there. Facilities without an organization are not recorded.
        /// For ordinary facilities and teachers a later class overwrites an earlier one, so with
        /// two classes on the same teacher only the last is kept. A class's own entry is recorded
        /// like any other.
        /// </summary>
        private void SelectCourseSlot()
        {
            if (occupyWonderDictV2 != null)
            {
                foreach (var (_, modules) in occupyWonderDictV2)
                {
                    modules.Recycle();
                }
                occupyWonderDictV2.Clear();
            }
            occupyMapFacilityV2?.Clear();
            occupyTeacherV2?.Clear();
            
            occupyWonderDictV2 ??= new Dictionary<Wonder, List<Class>>();
            occupyMapFacilityV2 ??= new Dictionary<MapFacility, Class>();
            occupyTeacherV2 ??= new Dictionary<CharacterEntity, Class>();

            var classList = FrameworkNs.Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < classList.Count; i++)
            {
                var @class = classList[i];
                // Assumes every class has a lesson plan and that this slot number is a valid index
                // into its slots.
                var lessonSlot = FrameworkNs.Module<LessonModule>.Instance.GetClassLessonPlanFromClass(@class).LessonSlots[GenericData.LessonSlot.SlotNumber];
                var mapFacility = lessonSlot.ActiveLayer.GetFacility();
                //New机制
                if (mapFacility != null && mapFacility.organization != null)
                {
                    if (FrameworkNs.Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(mapFacility.organization.Id, out var wonder))
                    {
                        if (!occupyWonderDictV2.TryGetValue(wonder, out var course))
                        {
                            course = FrameworkNs.PoolNs.CollectionPool.GetCollection<List<Class>>();
                            occupyWonderDictV2[wonder] = course;
                        }

                        // A wonder appends every class that uses it, which gives the count the
                        // four-class limit in OnChangeFacility checks.
                        course.Add(@class);

                    }
                    else
                    {
                        //Old机制
                        occupyMapFacilityV2[mapFacility] = @class;
                    }
                }

                var teacher = lessonSlot.ActiveLayer.GetTeacher();
                if (teacher != null)
                {
                    occupyTeacherV2[teacher] = @class;
                }
            }
        }

        /// <summary>
        /// Unbinds the red-point names from the outgoing layer before new data is set.
        /// </summary>
        protected override void BeforeChangeData(LessonSlot.Layer oldData)
        {
            base.BeforeChangeData(oldData);
            if (oldData == null)
            {
                return;
            }
            slotRedPointDisplay.FullName = null;
            teacherRedPointDisplay.FullName = null;
            facilityRedPointDisplay.FullName = null;
        }

        protected override void AfterChangeData(LessonSlot.Layer newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
            {
                return;
            }
            var slot = newData.LessonSlot;
            // Only the slot's active layer binds red points. A cell showing an inactive layer
            // keeps them null, so the badges appear on a single layer.
            bool enable = slot.ActiveLayer == newData;
            slotRedPointDisplay.FullName = enable ? slot.SlotRedPointName : null;
            teacherRedPointDisplay.FullName = enable ? slot.TeacherRedPointName : null;
            facilityRedPointDisplay.FullName = enable ?  slot.FacilityRedPointName :null;
        }

        protected override void RefreshUI(LessonSlot.Layer data)
        {
            if (data == null)
            {
                return;
            }
            // For example, if the current slot number in the week, recesses excluded, is 3, then
            // slots 0 to 2 count as past and slot 3 does not.
            var isPast = FrameworkNs.Module<LessonModule>.Instance.CurLessonSlotNumberInWeekWithoutRecess >
                         data.LessonSlot.SlotNumber;
            this.SetIsPast(isPast);
            // Certificates are cleared before the early returns below, so a locked club slot or a
            // missing course never keeps an earlier course's certificates.
            teacherSlot.certificates = null;
            // Club slots stop here, after the past state is drawn, until the club function is
            // unlocked.
            if (data.LessonSlot.SlotType == ClassLessonSlotMask.Club 
                && !FrameworkNs.Module<ClubModule>.Instance.ClubFunction.IsUnlock)
            {
                return;
            }

            var course = GetCourse();
    
            if (course == null)
            {
                return;
            }

            // A disabled show tween is jumped to its end so a refresh draws the cell fully shown
            // without replaying; OnNew is what replays it from the start.
            if (!showTween.enabled)
            {
                showTween.SetForwardDirectionAndEnabled();
                showTween.normalizedTime = 1f;
            }
            teacherSlot.certificates = course.Certificate;
            RefreshTeacherSlot(course);
            RefreshFacilitySlot(course);
            RefreshCourseInfo(course);
            // Runs after RefreshCourseInfo so a locked course's warning colour replaces the course
            // colour on TypeBG.
            RefreshLessonSlotState(course);
            IsTipsDirty = true;
        }

        private void RefreshTeacherSlot()
        {
            RefreshTeacherSlot(GetCourse());
        }
        //刷新授课老师槽位状态
        private void RefreshTeacherSlot(Course course)
        {
            switch (course?.courseTeacherType)
            {
                case CourseTeacherType.teacher:
                    teacherSlot.gameObject.SetActive(true);
                    var entity = GenericData?.GetTeacher();
                    teacherSlot.SetData(entity);
                    if (entity != null)
                    {
                        if (entity.CharacterInfo.Job is Teacher teacher)
                        {
                            teacherTypeIcon.sprite = teacher.CharacterEntity.CharacterInfo.Icon;
                            teacherTypeIcon.color = Color.white;
                            teacherTypeIcon.rectTransform.sizeDelta = new Vector2(48, 48);
                        }
                    }
                    else
                    {
                        teacherTypeIcon.sprite = SpriteTable.GetSprite("I_main_icon_CharacterNull_00");
                        teacherTypeIcon.color = Color.black.ReplateA(0.4f);
                        teacherTypeIcon.SetNativeSize();
                    }
        
                    if (teacherSlot.CharacterSlotPanel != null)
                    {
                        teacherSlot.CharacterSlotPanel.interactable = true;
                    }
                    break;
                case CourseTeacherType.classDean:
                    teacherSlot.gameObject.SetActive(true);
                    var cdEntity = GenericData?.GetTeacher();
                    teacherSlot.SetData(cdEntity);
                    if (cdEntity != null)
                    {
                        if (cdEntity.CharacterInfo.Job is Teacher cdTeacher)
                        {
                            teacherTypeIcon.sprite = cdTeacher.CharacterEntity.CharacterInfo.Icon;
                            teacherTypeIcon.rectTransform.sizeDelta = new Vector2(48, 48);
                            teacherTypeIcon.color = Color.white;
                        }
                    }
                    else
                    {
                        teacherTypeIcon.sprite = SpriteTable.GetSprite("I_main_icon_CharacterNull_00");
                        teacherTypeIcon.color = Color.black.ReplateA(0.4f);
                        teacherTypeIcon.SetNativeSize();
                    }

                    if (teacherSlot.CharacterSlotPanel)
                    {
                        teacherSlot.CharacterSlotPanel.interactable = false;
                    }
                    break;
                default:
                    teacherSlot.gameObject.SetActive(false);
                    break;
            }
        }

        private void RefreshCourseInfo(Course course)
        {
            // Expects a non-null course; RefreshUI returns earlier when there is none.
            courseName.text = course.GetCourseName();
            TypeBG.color = course.CourseColor;
            courseIcon.sprite = course.icon;
        }
        
        //刷新设施槽位状态
        private void RefreshFacilitySlot(Course course)
        {
            if (course == null)
            {
                return;
            }
            //没有独立设施授课，则设置设施槽位不启用
            if (course.placeType != CoursePlaceType.facility)
            {
                if (facilitySlot)
                {
                    facilitySlot.gameObject.SetActive(false);
                }
                return;
            }

            //授课设施
            var mapFacility = GenericData.GetFacility(course);
            //如果确定是需要设施的课程，又没有找到可用设施，自动安排一个
            if (course != null && course.placeType == CoursePlaceType.facility && mapFacility == null
                && GenericData is {LessonSlot: { ActiveLayer: var activeLayer } } && activeLayer == GenericData)
            {
                mapFacility = FrameworkNs.Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(GenericData, course);
                GenericData.SetFacility(mapFacility, false);
            }

            var slotState = SelectSlotState.Normal;

            //计算剩余座位
            if (mapFacility?.organization is {modules : {Count : > 0} organizationModules})
            {
                SeatProviderWidget seatProvideWidget = null;
                for (int i = 0; i < organizationModules.Count; i++)
                {
                    // If several seat-provider modules exist, the last one in the list is used.
                    if (organizationModules[i] is SeatProviderWidget widget) seatProvideWidget = widget;
                }

                if (seatProvideWidget != null)
                {
                    int capacity = seatProvideWidget.CalculateCapacity();
                    if (GenericData is {LessonSlot: { CurClass: { ClassMember: { } classMember } } }
                        && classMember.Capacity > capacity)
                        slotState = SelectSlotState.Warnning;
                }
            }
            else
                slotState = SelectSlotState.Error;
            
            if (facilitySlot != null)
            {
                facilitySlot.SetSlotState(slotState);
                facilitySlot.SetData(mapFacility);
                facilitySlot.gameObject.SetActive(true);
            }

            //设施需求类型图标
            if (facilityTypeIcon == null)
            {
                return;
            }

            if (mapFacility != null)
            {
                facilityTypeIcon.sprite = mapFacility.Facility.Icon;
                facilityTypeIcon.color = Color.white;
            }
            else
            {
                facilityTypeIcon.sprite = SpriteTable.GetSprite("I_main_icon_FacilityNull_00");
                facilityTypeIcon.color = Color.black.ReplateA(0.4f);
                facilityTypeIcon.SetNativeSize();
            }
        }

        /// <summary>
        /// Used for the facility slot's label. Without a facility or an owner, the label becomes a
        /// "missing" prefix plus the type text of the course's first facility config. It is null
        /// when there is no course or no configs.
        /// </summary>
        private string OnGetFacilityName(MapFacility arg)
        {
            if (arg == null || arg.Owner == null)
            {
                var course = GetCourse();
                if (course == null)
                {
                    return null;
                }
                if (course.FacilityConfigs.Length == 0)
                {
                    return null;
                }
                var facilityType = course.FacilityConfigs[0].FacilityType;
                string text = facilityType.FacilityTypeBlock.GetText();
                return I18nMgr.GetText("缺少") + I18nMgr.GetFormartText("key空格占位符", "{0}", text);
            }
            return arg.Owner.GetName();
        }

        /// <summary>
        /// Priority order: the course of a running lesson context for this slot, then the layer's
        /// preview course, then GetPreviewOrCourse as a fallback when the course so far tests
        /// false.
        /// </summary>
        private Course GetCourse()
        {
            if (GenericData == null)
            {
                return null;
            }
            Course course = GenericData.PreviewCourse;

            if (FrameworkNs.Module<LessonModule>.Instance.TryGetLessonStataContextByLessonSlot(GenericData.LessonSlot, out var context))
            {
                course = context.Course;
            }

            if (!course)
            {
                course = GenericData.GetPreviewOrCourse();
            }
            
            return course;
        }

        
        
        private void RefreshLessonSlotState()
        {
            RefreshLessonSlotState(GetCourse());
        }
        
        /// <summary>
        /// An unlocked course shows its own colours and the info group. A locked one shows the
        /// lock, paints the type and background in the bad-key colour and hides the info group.
        /// </summary>
        private void RefreshLessonSlotState(Course course)
        {
            if (FrameworkNs.Module<LessonModule>.Instance.CheckCourseIsUnlock(course))
            {
                lockImage.SetActive(false);
                TypeBG.color = course.CourseColor;
                background.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                courseName.color = Color.black.ReplateA(.95f);
                infoGroup.SetActive(true);
            }
            else
            {
                lockImage.SetActive(true);
                TypeBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                courseName.color = Color.white.ReplateA(.8f);
                background.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                infoGroup.SetActive(false);
            }
        }
        
        /// <summary>
        /// Tips are offered only for the current slot and later ones; this is the same comparison
        /// as the past check in RefreshUI, inverted.
        /// </summary>
        public bool Tipsable
        {
            get
            {
                if (GenericData == null)
                {
                    return false;
                }
                return FrameworkNs.Module<LessonModule>.Instance.CurLessonSlotNumberInWeekWithoutRecess <=GenericData.LessonSlot.SlotNumber ;
            }
        }

        /// <summary>
        /// Returns null without data. Otherwise it fetches the CourseTips UI instance from the
        /// object table on the middle layer and fills it with this layer.
        /// </summary>
        public GameObject GetTipsData()
        {
            if (GenericData == null)
            {
                return null;
            }
            
            
            var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<CourseTips>("CourseTips", UILayer.MiddleUI, null);
            tips.SetData(GenericData);
            return tips.gameObject;
        }

        public bool IsTipsDirty
        {
            get;
            set;
        }
        /// <summary>
        /// Restarts the show tween from time 0 in the forward direction, for when the cell is newly
        /// shown.
        /// </summary>
        public void OnNew()
        {
            if (showTween)
            {
                showTween.enabled = false;
                showTween.normalizedTime = 0;
                showTween.SetForwardDirectionAndEnabled();
            }
        }

        public System.Action OnRightClick;
        /// <summary>
        /// Only right clicks are forwarded, and only when the cell has data; other buttons do
        /// nothing here.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (GenericData == null)
            {
                return;
            }

            if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnRightClick?.Invoke();
            }
        }
    }
}
