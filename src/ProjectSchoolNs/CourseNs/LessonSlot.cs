/*
 * Holds one cell of a class timetable, identified by day and lesson index and split into layers,
 * where layer 0 is the base and a set higher layer overrides it. Each layer stores either a fixed
 * course or a category, plus a teacher and a facility. The layer setters report back to the lesson
 * module by marking the class plan dirty and sending slot change notifications. When the edited
 * slot is today's current lesson, they stop the running lesson and can start it again. LessonSlot
 * copies or swaps whole slots layer by layer and then picks teachers and facilities again, and
 * LessonStateContext is a pooled record of one running lesson.
 */
using System.Collections.Generic;

using Zennerix.CharacterSystem;

using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;

using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;

using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// A cell for one class at Day and Index; it owns MaxLayerCount layers, built in the
    /// constructor, and each layer points back to this slot.
    /// </summary>
    public class LessonSlot
    {
        /// <summary>
        /// One layer of a slot. isSet says whether the layer holds anything. When isCategory is
        /// true, the real course is looked up per class from categoryType each time it is read;
        /// otherwise designatedCourse is used as it is.
        /// </summary>
        public class Layer
        {
            public int LayerIndex { get { return this.layerIndex; } }
            public LessonSlot LessonSlot { get { return this.lessonSlot; } }

            /// <summary>
            /// 是否有发生过改动，如果没有的话使用默认值，但是移动会把改动的值清空
            /// 连堂识别避开没有改动的表格格子
            /// </summary>
            public bool IsSet { get { return this.isSet; } }
            public bool IsCategory { get { return this.isCategory; } }
            public CategoryType CategoryType { get { return this.categoryType; } }
            public CourseTeacherType CourseTeacherType { get { return this.courseTeacherType; } }
            public Course DesignatedCourse { get { return this.designatedCourse; } }
            public CharacterEntity DesignatedTeacher { get { return this.designatedTeacher; } }
            public ProjectSchoolNs.WorldNs.MapFacility DesignatedFacility { get { return this.designatedFacility; } }
            /// <summary>
            /// Cleared by SetCourse, SetCategory and SetEmpty. While the layer is set,
            /// GetPreviewOrCourse and GetFacility prefer it over the stored course.
            /// </summary>
            public Course PreviewCourse { get; set; } = null;

            public bool IsNormal { get; set; } = true;

            /// <summary>
            /// 层级下标，0 = 基础层，大于 0 = 配置层
            /// </summary>
            private int layerIndex;
            private LessonSlot lessonSlot;
            private bool isSet = false;//注意！！！任何可能改变此值的地方都需要处理相应逻辑，值为 false 时需要调用 SetDefault。
            private bool isCategory = false;//标记为下面指定的课堂是否属于类型？注意！！！任何可能改变此值的地方都需要处理相应逻辑
            private CategoryType categoryType;
            private CourseTeacherType courseTeacherType;
            /// <summary>
            /// 注意：不能直接改变 designatedCourse 的值，请使用SetCourse。（因为需要应用教师类型的值）
            /// </summary>
            private Course designatedCourse;
            /// <summary>
            /// GetTeacher returns this only for teacher-type courses; for class-dean courses it
            /// returns the class dean and ignores this field.
            /// </summary>
            private CharacterEntity designatedTeacher;
            private ProjectSchoolNs.WorldNs.MapFacility designatedFacility;

            public Layer(int index, LessonSlot lessonSlot)
            {
                this.layerIndex = index;
                this.lessonSlot = lessonSlot;
            }

            /// <summary>
            /// Sets a fixed course. The teacher and facility are left as they were. Nothing happens
            /// if the course is null, is already designated, or if TryConsumeCourse refuses it.
            /// Only after a successful consume is the old course handed back with RecycleCourse.
            /// </summary>
            public void SetCourse(Course course, bool checkToStartLesson = false)
            {
                if (course == null)
                {
                    return;
                }
                // Returning before TryConsumeCourse keeps the same course from being consumed a
                // second time.
                if (this.designatedCourse == course)
                {
                    return;
                }
                if (!Module<LessonModule>.Instance.TryConsumeCourse(course))
                {
                    return;
                }
                // The running lesson is stopped while the old fields are still in place, before
                // the new course replaces them.
                if (this.isSet)
                {
                    this.CheckToStopLesson();
                }
                if (this.designatedCourse != null)
                {
                    Module<LessonModule>.Instance.RecycleCourse(this.designatedCourse);
                }
                this.isSet = true;
                this.isCategory = false;
                this.designatedCourse = course;
                PreviewCourse = null;
                // The category and teacher type are copied from the course, so GetTeacher,
                // CheckCanSart and GetTeachingEvaluations can read them from the layer.
                this.categoryType = course.categoryType;
                this.courseTeacherType = course.courseTeacherType;
                // Callers doing batch edits, such as CopyTo, pass false and start the lesson
                // later.
                if (checkToStartLesson)
                {
                    this.CheckToStartLesson();
                }
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
            }

            /// <summary>
            /// Switches the layer to category mode; the concrete course is looked up per class when
            /// it is read. Unlike SetCourse, nothing is consumed here; only the previously
            /// designated course is recycled.
            /// </summary>
            public void SetCategory(CategoryType categoryType, bool checkToStartLesson = false)
            {
                // Setting the same category again on a set category layer changes nothing.
                if (this.isSet && this.isCategory && this.categoryType == categoryType)
                {
                    return;
                }
                this.CheckToStopLesson();
                List<Course> list = Module<LessonModule>.Instance.GetCourseListFromCatgory(categoryType);
                this.isSet = true;
                this.isCategory = true;
                if (this.designatedCourse != null)
                {
                    Module<LessonModule>.Instance.RecycleCourse(this.designatedCourse);
                }
                this.designatedCourse = null;
                PreviewCourse = null;
                this.categoryType = categoryType;
                // Example: a category with no courses leaves isSet false, isCategory true and
                // categoryType set. GetCourse then returns null and ActiveLayer falls back to a
                // lower layer, yet the plan is still marked dirty and notified.
                if (list is null || list.Count <= 0)
                {
                    this.isSet = false;
                    if (checkToStartLesson)
                    {
                        this.CheckToStartLesson();
                    }
                    Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                    Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
                    return;
                }
                // Only the first course in the list decides the teacher type for the whole
                // category.
                this.courseTeacherType = list[0].courseTeacherType;
                if (checkToStartLesson)
                {
                    this.CheckToStartLesson();
                }
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
            }

            /// <summary>
            /// Acts only when this layer is set and its slot is today's day at the lesson module's
            /// current index. Any lesson bound to the slot is stopped first, then StartLesson runs
            /// for the class and slot, not for this particular layer.
            /// </summary>
            public void CheckToStartLesson()
            {
                if (!this.isSet)
                {
                    return;
                }
                if (this.lessonSlot.Day != Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.Day || this.lessonSlot.Index != Module<LessonModule>.Instance.CurrentLessonIndex)
                {
                    return;
                }
                Module<LessonModule>.Instance.StopLessonByLessonSlot(this.lessonSlot);
                Module<LessonModule>.Instance.StartLesson(this.lessonSlot.curClass, this.lessonSlot);
            }

            /// <summary>
            /// Stops by slot rather than by layer, so whatever lesson runs in this slot is stopped,
            /// whichever layer is being edited.
            /// </summary>
            private void CheckToStopLesson()
            {
                if (!this.isSet)
                {
                    return; //上锁的时候直接跳过（上锁 = 课程未设置）
                }
                if (this.lessonSlot.Day != Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.Day || this.lessonSlot.Index != Module<LessonModule>.Instance.CurrentLessonIndex)
                {
                    return;//不是本日本节课（此时需要停止的是隔壁的课）
                }
                Module<LessonModule>.Instance.StopLessonByLessonSlot(this.lessonSlot);
            }

            /// <summary>
            /// A null teacher is accepted and clears the field. With checkToStartLesson and a
            /// lesson already running in the slot, the lesson is stopped, the teacher replaced and
            /// the lesson restarted, so it picks up the new teacher. Otherwise only the field
            /// changes. Unlike course edits, isSet is not checked.
            /// </summary>
            public void SetTeacher(CharacterEntity characterEntity, bool checkToStartLesson = false)
            {
                if (this.designatedTeacher == characterEntity)
                {
                    return;
                }
                if (checkToStartLesson && Module<LessonModule>.Instance.TryGetLessonStataContextByLessonSlot(this.lessonSlot, out var lessonStateContext))
                {
                    Module<LessonModule>.Instance.StopLesson(lessonStateContext);
                    this.designatedTeacher = characterEntity;
                    Module<LessonModule>.Instance.StartLesson(this.lessonSlot.curClass, this.lessonSlot);
                }
                else
                {
                    this.designatedTeacher = characterEntity;
                }
                Module<LessonModule>.Instance.NotifySlotTeacherChanged(this.lessonSlot);
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
            }

            /// <summary>
            /// Uses the same stop, assign and restart pattern as SetTeacher. GetFacility returns
            /// this value only for facility-placed courses.
            /// </summary>
            public void SetFacility(ProjectSchoolNs.WorldNs.MapFacility mapFacility, bool checkToStartLesson = false)
            {
                if (this.designatedFacility == mapFacility)
                {
                    return;
                }
                if (checkToStartLesson && Module<LessonModule>.Instance.TryGetLessonStataContextByLessonSlot(this.lessonSlot, out var lessonStateContext))
                {
                    Module<LessonModule>.Instance.StopLesson(lessonStateContext);
                    this.designatedFacility = mapFacility;
                    Module<LessonModule>.Instance.StartLesson(this.lessonSlot.curClass, this.lessonSlot);
                }
                else
                {
                    this.designatedFacility = mapFacility;
                }
                Module<LessonModule>.Instance.NotifySlotFacilityChanged(this.lessonSlot);
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
            }

            /// <summary>
            /// Returns a set layer to its default. Overlay layers and layers of Normal slots are
            /// emptied. On the base layer of a Matin or Club slot, the module's default course for
            /// that type is applied, or the layer is emptied if there is none. If the layer already
            /// holds that default, nothing changes. Base layers of any other slot type are left
            /// untouched.
            /// </summary>
            public void SetDefault(bool notifyChanged, bool recycleCourse, bool checkToStartLesson)
            {
                if (!this.isSet)
                {
                    return; //上锁的时候直接跳过（上锁 = 课程未设置）
                }
                if (this.layerIndex != 0 || this.lessonSlot.SlotType == ClassLessonSlotMask.Normal)
                {
                    this.SetEmpty(notifyChanged, recycleCourse);
                }
                if (this.layerIndex == 0)
                {
                    if (this.lessonSlot.SlotType == ClassLessonSlotMask.Matin || this.lessonSlot.SlotType == ClassLessonSlotMask.Club)
                    {
                        Course course = this.lessonSlot.SlotType == ClassLessonSlotMask.Matin ? Module<LessonModule>.Instance.DefaultMatin : Module<LessonModule>.Instance.DefaultClub;
                        if (course == null)
                        {
                            this.SetEmpty(notifyChanged, recycleCourse);
                            return;
                        }
                        if (course == this.designatedCourse)
                        {
                            return;
                        }
                        // notifyChanged and recycleCourse have no effect on this path: SetCourse
                        // always consumes the new course, recycles the old one and notifies.
                        this.SetCourse(course, checkToStartLesson);
                    }
                }
            }

            /// <summary>
            /// Clears every field, including teacher and facility, and resets categoryType to
            /// other. SwapTo passes recycleCourse false because it puts the saved course objects
            /// back into the layers afterwards.
            /// </summary>
            private void SetEmpty(bool notifyChanged, bool recycleCourse)
            {
                this.CheckToStopLesson();
                if (recycleCourse && this.designatedCourse != null)
                {
                    Module<LessonModule>.Instance.RecycleCourse(this.designatedCourse);
                }
                this.isSet = false;
                this.isCategory = false;
                this.categoryType = CategoryType.other;
                this.designatedCourse = null;
                this.designatedTeacher = null;
                this.designatedFacility = null;
                PreviewCourse = null;
                // The plan is always marked dirty; only the change notification depends on
                // notifyChanged.
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                if (notifyChanged)
                {
                    Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
                }
            }

            /// <summary>
            /// 复制到指定层
            /// </summary>
            /// <param name="checkToStartLesson">复制后是否检查开始课程</param>
            public void CopyTo(Layer toLayer, bool checkToStartLesson)
            {
                if (this == toLayer)
                {
                    return;
                }
                if (!this.isSet && !toLayer.isSet)
                {
                    return;
                }
                // A set source is copied as a category or as a fixed course. An unset source
                // resets the target to its default, with recycling and notification.
                if (this.isSet)
                {
                    if (this.isCategory)
                    {
                        toLayer.SetCategory(this.categoryType, false);
                    }
                    else
                    {
                        // If TryConsumeCourse refuses the course, the target keeps its previous
                        // content and the teacher and facility steps below work on that.
                        toLayer.SetCourse(this.designatedCourse, false);
                    }
                }
                else
                {
                    toLayer.SetDefault(true, true, false);
                }
                //设置老师
                if (toLayer.CourseTeacherType == CourseTeacherType.teacher)
                {
                    // The teacher is picked again by the lesson module and never copied from the
                    // source. For class-dean courses, CheckRemoveOtherClassLessonSlotTeacher runs
                    // instead of an assignment.
                    CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(toLayer);
                    toLayer.SetTeacher(teacher, false);
                }
                else if (toLayer.CourseTeacherType == CourseTeacherType.classDean)
                {
                    Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(toLayer);
                }
                //设置教室
                Course course = toLayer.GetPreviewOrCourse();
                // The facility is picked again only for facility-placed courses. Main-classroom
                // courses read the class's own facility in GetFacility.
                if (course != null && course.placeType == CoursePlaceType.facility)
                {
                    var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(toLayer, course);
                    toLayer.SetFacility(bestFacility, false);
                }
                Module<LessonModule>.Instance.RefreshClassPlanImmediately(toLayer.LessonSlot.CurClass, false);
                // The config notification pairs the source's category with the target slot's
                // SlotNumber.
                if (this.IsCategory)
                {
                    Module<LessonModule>.Instance.NotifyOnConfigCourse(this.CategoryType, toLayer.LessonSlot.SlotNumber);
                }
                if (checkToStartLesson)
                {
                    toLayer.CheckToStartLesson();
                }
            }

            /// <summary>
            /// Exchanges course state between two layers, which may sit in different slots. The
            /// teacher and facility are not exchanged: SetDefault may clear them, and
            /// LessonSlot.SwapTo picks them again afterwards.
            /// </summary>
            public void SwapTo(Layer toLayer, bool checkToStartLesson)
            {
                if (this == toLayer)
                {
                    return;
                }
                if (!this.isSet && !toLayer.isSet)
                {
                    return;
                }
                // Both layers are saved first because SetDefault below overwrites their fields.
                bool _this_isSet = this.isSet;
                Course _this_designatedCourse = this.designatedCourse;
                bool _this_isCategory = this.isCategory;
                CategoryType _this_categoryType = this.categoryType;
                CourseTeacherType _this_courseTeacherType = this.courseTeacherType;

                bool _toLayer_isSet = toLayer.isSet;
                Course _toLayer_designatedCourse = toLayer.designatedCourse;
                bool _toLayer_isCategory = toLayer.isCategory;
                CategoryType _toLayer_categoryType = toLayer.categoryType;
                CourseTeacherType _toLayer_courseTeacherType = toLayer.courseTeacherType;

                this.SetDefault(false, false, false);
                toLayer.SetDefault(false, false, false);

                // The fields are written directly instead of through SetCourse, so no course is
                // consumed or recycled; the same course objects just move between the layers.
                this.isSet = _toLayer_isSet;
                this.designatedCourse = _toLayer_designatedCourse;
                this.isCategory = _toLayer_isCategory;
                this.categoryType = _toLayer_categoryType;
                this.courseTeacherType = _toLayer_courseTeacherType;

                toLayer.isSet = _this_isSet;
                toLayer.designatedCourse = _this_designatedCourse;
                toLayer.isCategory = _this_isCategory;
                toLayer.categoryType = _this_categoryType;
                toLayer.courseTeacherType = _this_courseTeacherType;

                if (checkToStartLesson)
                {
                    this.CheckToStartLesson();
                    toLayer.CheckToStartLesson();
                }
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
                Module<LessonModule>.Instance.NotifySlotCourseChanged(toLayer.lessonSlot);
            }

            /// <summary>
            /// Saves the layer into a SimpleLessonSlot. An unset layer only gets IsSet false, and
            /// the other fields keep whatever a new SimpleLessonSlot holds. courseTeacherType is
            /// not saved; FromSimpleLessonSlot rebuilds it.
            /// </summary>
            public SimpleLessonSlot ToSimpleLessonSlot()
            {
                var simpleLessonSlot = new SimpleLessonSlot();
                if (this.isSet)
                {
                    simpleLessonSlot.IsSet = true;
                    simpleLessonSlot.IsCategory = this.isCategory;
                    simpleLessonSlot.CategoryType = this.categoryType;
                    simpleLessonSlot.DesignatedCourse = this.designatedCourse; //忽略保存课程时，课程不存在的情况（该情况应该在资源卸载时主动停止此槽上正在执行的课程）
                    simpleLessonSlot.DesignatedTeacher = this.designatedTeacher; //务必外部调用此函数时把老师的影响移除，影响简略内容细节的应该等还原时重算
                    simpleLessonSlot.DesignatedFacility = this.designatedFacility;//务必外部调用此函数时把教室的影响移除，影响简略内容细节的应该等还原时重算
                }
                else
                {
                    simpleLessonSlot.IsSet = false;
                }
                return simpleLessonSlot;
            }

            /// <summary>
            /// Restores a saved layer and by default starts the lesson if it is due. An unset
            /// snapshot resets the layer through SetDefault, which recycles and notifies. A set
            /// snapshot is written into the fields directly, with no TryConsumeCourse and no
            /// recycling of the previous course.
            /// </summary>
            public void FromSimpleLessonSlot(SimpleLessonSlot simpleLessonSlot, bool checkToStartLesson = true)
            {
                if (!this.isSet && !simpleLessonSlot.IsSet)
                {
                    return;
                }
                if (!simpleLessonSlot.IsSet)
                {
                    this.SetDefault(true, true, checkToStartLesson);
                    return;
                }
                this.CheckToStopLesson();
                this.isSet = simpleLessonSlot.IsSet;
                this.isCategory = simpleLessonSlot.IsCategory;
                this.designatedCourse = simpleLessonSlot.DesignatedCourse;
                // The teacher type comes from the category's first course or from the designated
                // course. If a category has no courses, the old teacher type is kept.
                if (this.isCategory)
                {
                    this.categoryType = simpleLessonSlot.CategoryType;
                    List<Course> list = Module<LessonModule>.Instance.GetCourseListFromCatgory(this.categoryType);
                    if (list != null && list.Count > 0)
                    {
                        this.courseTeacherType = list[0].courseTeacherType;
                    }
                }
                else if (this.designatedCourse != null)
                {
                    this.categoryType = this.designatedCourse.categoryType;
                    this.courseTeacherType = this.designatedCourse.courseTeacherType;
                }
                this.designatedTeacher = simpleLessonSlot.DesignatedTeacher;
                this.designatedFacility = simpleLessonSlot.DesignatedFacility;
                if (checkToStartLesson)
                {
                    this.CheckToStartLesson();
                }
                Module<LessonModule>.Instance.SetClassLessonPlanDirty(this.lessonSlot.curClass);
                Module<LessonModule>.Instance.NotifySlotCourseChanged(this.lessonSlot);
            }

            /// <summary>
            /// 目前没有什么情景用到此功能，需要时使用配置来设定，而不是直接开始
            /// </summary>
            public bool CheckCanSart()
            {
                // Checks the resolved course. Teacher and class-dean courses need GetTeacher to
                // return someone. Main-classroom courses need the class to be enabled. Facility
                // courses need a designated facility whose owner exists and is enabled. Any other
                // teacher or place type passes.
                Course course = this.GetCourse();
                if (course == null)
                {
                    return false; //不应该发生的情况
                }
                CourseTeacherType teacherType = course.courseTeacherType;

                switch (teacherType)
                {
                    case CourseTeacherType.teacher:
                    case CourseTeacherType.classDean:
                        if (this.GetTeacher() == null)
                        {
                            return false;
                        }
                        break;
                }
                switch (course.placeType)
                {
                    case CoursePlaceType.mainClassRoom:
                        if (!this.lessonSlot.curClass.isEnable)
                        {
                            return false; //教室停用的话，找不到可用的教室，不能开始
                        }
                        break;
                    case CoursePlaceType.facility:
                        var facility = this.GetFacility();
                        if (facility == null || facility.Owner == null || !facility.Owner.isEnable)
                        {
                            return false; //设施的主人停用的话，找不到可用的教室，不能开始
                        }
                        break;
                }
                return true;
            }

            /// <summary>
            /// An unset layer returns null. A category layer asks the lesson module for that
            /// category's course for this class, so the answer can change from class to class. A
            /// fixed layer returns the stored course.
            /// </summary>
            public Course GetCourse()
            {
                if (!this.isSet)
                {
                    return null;
                }
                if (this.isCategory)
                {
                    return Module<LessonModule>.Instance.GetCategoryCourseByClass(this.lessonSlot.curClass, this.categoryType);
                }
                else
                {
                    return this.designatedCourse;
                }
            }

            /// <summary>
            /// Uses the same branches as GetCourse, but the category lookup goes through the
            /// module's Unsafe variant.
            /// </summary>
            public Course GetCourseUnsafe()
            {
                if (!this.isSet)
                {
                    return null;
                }
                if (this.isCategory)
                {
                    return Module<LessonModule>.Instance.GetCategoryCourseByClassUnsafe(this.lessonSlot.curClass, this.categoryType);
                }
                else
                {
                    return this.designatedCourse;
                }
            }

            /// <summary>
            /// Resolves the course like GetCourse, but a PreviewCourse wins when the layer is set;
            /// on an unset layer the preview is ignored and null is returned.
            /// </summary>
            public Course GetPreviewOrCourse()
            {
                if (!this.isSet)
                {
                    return null;
                }
                if (this.PreviewCourse != null)
                {
                    return this.PreviewCourse;
                }

                if (this.isCategory)
                {
                    return Module<LessonModule>.Instance.GetCategoryCourseByClass(this.lessonSlot.curClass, this.categoryType);
                }
                else
                {
                    return this.designatedCourse;
                }
            }

            /// <summary>
            /// The stored courseTeacherType decides: teacher courses use the designated teacher,
            /// class-dean courses always use the class dean, and any other type has no teacher.
            /// </summary>
            public CharacterEntity GetTeacher()
            {
                if (!this.isSet)
                {
                    return null;
                }
                return this.courseTeacherType switch
                {
                    CourseTeacherType.teacher => this.designatedTeacher,
                    CourseTeacherType.classDean => this.lessonSlot.curClass.ClassDean.Character,
                    _ => null,
                };
            }

            /// <summary>
            /// Applies the same rule, using the given course's teacher type instead of the stored
            /// one; on a set layer a null course throws.
            /// </summary>
            public CharacterEntity GetTeacher(Course course)
            {
                if (!this.isSet)
                {
                    return null;
                }
                return course.courseTeacherType switch
                {
                    CourseTeacherType.teacher => this.designatedTeacher,
                    CourseTeacherType.classDean => this.lessonSlot.curClass.ClassDean.Character,
                    _ => null,
                };
            }

            /// <summary>
            /// Main-classroom courses, and a set layer whose course resolves to null, use the
            /// class's own facility. Facility courses use the designated one, and other place types
            /// give null.
            /// </summary>
            public ProjectSchoolNs.WorldNs.MapFacility GetFacility()
            {
                if (!this.isSet)
                {
                    return null;
                }
                var previewCourse = this.GetPreviewOrCourse();
                if (previewCourse == null)
                {
                    return this.lessonSlot.curClass.MapFacility;
                }
                return previewCourse.placeType switch
                {
                    CoursePlaceType.mainClassRoom => this.lessonSlot.curClass.MapFacility,
                    CoursePlaceType.facility => this.designatedFacility,
                    _ => null,
                };
            }

            /// <summary>
            /// Applies the same rule to a given course; a null course falls back to the class's
            /// facility.
            /// </summary>
            public ProjectSchoolNs.WorldNs.MapFacility GetFacility(Course course)
            {
                if (!this.isSet)
                {
                    return null;
                }
                if (course == null)
                {
                    return this.lessonSlot.curClass.MapFacility;
                }
                return course.placeType switch
                {
                    CoursePlaceType.mainClassRoom => this.lessonSlot.curClass.MapFacility,
                    CoursePlaceType.facility => this.designatedFacility,
                    _ => null,
                };
            }

            /// <summary>
            /// Rates the teaching as low, middle or high. Any missing piece gives middle: no
            /// Teacher job, no facility, no class plan, or HasTargetMajor false for the class
            /// members.
            /// </summary>
            public LevelRank GetTeachingEvaluations()
            {
                CharacterEntity teacher = this.GetTeacher();
                if (teacher == null || teacher.Job is not Teacher teacherJob)
                {
                    return LevelRank.middle;
                }
                ProjectSchoolNs.WorldNs.MapFacility facility = this.GetFacility();
                if (facility == null)
                {
                    return LevelRank.middle;
                }
                if (!this.lessonSlot.TryGetPlan(out ClassLessonPlan classLessonPlan))
                {
                    return LevelRank.middle;
                }
                if (!Module<LessonModule>.Instance.HasTargetMajor(classLessonPlan.CurClass.ClassMember.Characters))
                {
                    return LevelRank.middle;
                }

                // Example: teaching ability 40 with efficiency 1.5 gives 60. A requirement of 61
                // gives low, 20 gives middle because 60 is not above 3 × 20, and 19 gives high.
                // For a fixed course, categoryType is the one copied from that course in
                // SetCourse.
                int abilityValue = Mathf.FloorToInt(teacherJob.TeachingAbility.Value * facility.organization.efficiency);
                int requiredAbility = classLessonPlan.CourseState.GetRequiredAbility(this.categoryType);
                if (abilityValue < requiredAbility)
                {
                    return LevelRank.low;
                }
                else if (abilityValue > requiredAbility * 3)
                {
                    return LevelRank.high;
                }
                else
                {
                    return LevelRank.middle;
                }
            }
        }

        /// <summary>
        /// BasicLayer and OverlayLayer read indices 0 and 1 directly, so this must stay at least 2.
        /// </summary>
        public const int MaxLayerCount = 2;

        public int Day { get; private set; }
        public int Index { get; private set; }
        /// <summary>
        /// 方便使用的值 = Day * lessonsInaDay + Index
        /// </summary>
        public int SlotNumber { get => this.Day * 6 + this.Index; }
        public ClassLessonSlotMask SlotType { get; private set; }
        public Class CurClass { get { return this.curClass; } }


        private bool isSet = false;
        private Class curClass;
        private Layer[] layers;
        private string slotRedPointName;
        private string teacherRedPointName;
        private string facilityRedPointName;

        public LessonSlot(Class curClass, int day, int index, ClassLessonSlotMask slotType)
        {
            this.curClass = curClass;
            this.Day = day;
            this.Index = index;
            this.SlotType = slotType;
            this.layers = new Layer[MaxLayerCount];
            for (int i = 0; i < this.layers.Length; i++)
            {
                // Each layer's index equals its position in the array, which SetDefault uses to
                // tell the base layer apart.
                this.layers[i] = new Layer(i, this);
            }
        }

        public Layer BasicLayer { get { return this.layers[0]; } }
        public Layer OverlayLayer { get { return this.layers[1]; } }
        /// <summary>
        /// Scans from the top layer down and returns the first set layer above the base. The base
        /// layer is returned even when it is unset.
        /// </summary>
        public Layer ActiveLayer
        {
            get
            {
                for (int i = this.layers.Length - 1; i > 0; --i)
                {
                    if (this.layers[i].IsSet)
                    {
                        return this.layers[i];
                    }
                }
                return this.layers[0];
            }
        }
        public Layer[] Layers { get { return this.layers; } }

        /// <summary>
        /// The name is built on first read and cached after that; the teacher and facility names
        /// extend it with suffixes.
        /// </summary>
        public string SlotRedPointName
        {
            get
            {
                if (string.IsNullOrEmpty(this.slotRedPointName))
                {
                    this.slotRedPointName = $"ClassSchedule.S.{this.curClass.Id}.{this.SlotNumber}";
                }
                return this.slotRedPointName;
            }
        }

        public string TeacherRedPointName
        {
            get
            {
                if (string.IsNullOrEmpty(this.teacherRedPointName))
                {
                    this.teacherRedPointName = $"ClassSchedule.S.{this.curClass.Id}.{this.SlotNumber}.NoTeacher";
                }
                return this.teacherRedPointName;
            }
        }

        public string FacilityRedPointName
        {
            get
            {
                if (string.IsNullOrEmpty(this.facilityRedPointName))
                {
                    this.facilityRedPointName = $"ClassSchedule.S.{this.curClass.Id}.{this.SlotNumber}.Facility.NoFacility";
                }
                return this.facilityRedPointName;
            }
        }

        /// <summary>
        /// Looks up the class plan through the lesson module on every call.
        /// </summary>
        public bool TryGetPlan(out ClassLessonPlan plan)
        {
            return Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(curClass, out plan);
        }

        /// <summary>
        /// Valid indices run from 0 to MaxLayerCount - 1; any other index throws from the array.
        /// </summary>
        public Layer GetLayer(int layer)
        {
            return this.layers[layer];
        }

        /// <summary>
        /// 复制数据到指定槽位
        /// </summary>
        public void CopyTo(LessonSlot toLessonSlot)
        {
            // Copies layer by layer with lesson starts disabled. Then, from GetCourse, the teacher
            // and facility are picked again, after Layer.CopyTo has already picked them from the
            // preview or the course. Finally the layer's lesson is started if it is due.
            for (int i = 0; i < this.layers.Length; i++)
            {
                Layer fromLayer = this.layers[i];
                Layer toLayer = toLessonSlot.layers[i];
                fromLayer.CopyTo(toLayer, false);
                if (toLayer.IsSet)
                {
                    Course course = toLayer.GetCourse();
                    if (course != null)
                    {
                        if (course.courseTeacherType == CourseTeacherType.teacher)
                        {
                            CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(toLayer);
                            toLayer.SetTeacher(teacher, false);
                        }
                        else if (course.courseTeacherType == CourseTeacherType.classDean)
                        {
                            Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(toLayer);
                        }
                        if (course.placeType == CoursePlaceType.facility)
                        {
                            var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(toLayer, course);
                            toLayer.SetFacility(bestFacility, false);
                        }
                    }
                }
                toLayer.CheckToStartLesson();
            }
            Module<LessonModule>.Instance.RefreshClassPlanImmediately(this.curClass, true);
        }


        /// <summary>
        /// Swaps layer by layer. For each pair it picks teacher and facility again for both layers
        /// from their resolved course and starts any lesson that is due. After the class plan is
        /// refreshed, a second pass picks them once more, target layer first, without starting
        /// lessons.
        /// </summary>
        public void SwapTo(LessonSlot toLessonSlot)
        {
            for (int i = 0; i < this.layers.Length; i++)
            {
                Layer layer = this.layers[i];
                Layer toLayer = toLessonSlot.layers[i];
                layer.SwapTo(toLayer, false);


                //设置老师
                Course course = layer.GetCourse();
                // A layer whose course resolves to null keeps whatever teacher and facility the
                // layer swap left behind.
                if (course != null)
                {
                    if (course.courseTeacherType == CourseTeacherType.teacher)
                    {
                        CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(layer);
                        layer.SetTeacher(teacher, false);
                    }
                    else if (course.courseTeacherType == CourseTeacherType.classDean)
                    {
                        Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(layer);
                    }
                    if (course.placeType == CoursePlaceType.facility)
                    {
                        var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(layer, course);
                        layer.SetFacility(bestFacility, false);
                    }
                }
                layer.CheckToStartLesson();

                course = toLayer.GetCourse();
                if (course != null)
                {
                    if (course.courseTeacherType == CourseTeacherType.teacher)
                    {
                        CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(toLayer);
                        toLayer.SetTeacher(teacher, false);
                    }
                    else if (course.courseTeacherType == CourseTeacherType.classDean)
                    {
                        Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(toLayer);
                    }
                    if (course.placeType == CoursePlaceType.facility)
                    {
                        var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(toLayer, course);
                        toLayer.SetFacility(bestFacility, false);
                    }
                }
                toLayer.CheckToStartLesson();
            }
            // Only this slot's class is refreshed, between the two passes.
            Module<LessonModule>.Instance.RefreshClassPlanImmediately(this.curClass, true);

            //设置教室
            for (int i = 0; i < this.layers.Length; i++)
            {
                Layer layer = this.layers[i];
                Layer toLayer = toLessonSlot.layers[i];

                Course course = toLayer.GetCourse();
                if (course != null)
                {
                    if (course.courseTeacherType == CourseTeacherType.teacher)
                    {
                        CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(toLayer);
                        toLayer.SetTeacher(teacher, false);
                    }
                    else if (course.courseTeacherType == CourseTeacherType.classDean)
                    {
                        Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(toLayer);
                    }
                    if (course.placeType == CoursePlaceType.facility)
                    {
                        var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(toLayer, course);
                        toLayer.SetFacility(bestFacility, false);
                    }
                }

                course = layer.GetCourse();
                if (course != null)
                {
                    if (course.courseTeacherType == CourseTeacherType.teacher)
                    {
                        CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(layer);
                        layer.SetTeacher(teacher, false);
                    }
                    else if (course.courseTeacherType == CourseTeacherType.classDean)
                    {
                        Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(layer);
                    }
                    if (course.placeType == CoursePlaceType.facility)
                    {
                        var bestFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(layer, course);
                        layer.SetFacility(bestFacility, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pooled record of one running lesson. The constructor is private, so instances come only
    /// from Take and go back through Recycle.
    /// </summary>
    public class LessonStateContext : IPoolObject
    {
        public static LessonStateContext Take(Class curClass, LessonSlot.Layer lessonSlotLayer, Course course)
        {
            // Class, layer and course are filled here; State, EventCircleInstanceV2, Lesson and
            // Facility are left for the caller to set.
            var context = pool.TakeOne();
            context.curClass = curClass;
            context.lessonSlotLayer = lessonSlotLayer;
            context.course = course;
            return context;
        }

        public static void Recycle(LessonStateContext lessonStateContext)
        {
            // After recycling, the caller must stop using the context, since a later Take can hand
            // out the same object again.
            pool.Recycle(lessonStateContext);
        }

        private static ObjectPool<LessonStateContext> pool = new ObjectPool<LessonStateContext>(() => new LessonStateContext());

        /// <summary>
        /// Reads through the layer to its slot, so it throws while the context has no layer.
        /// </summary>
        public int Index { get => this.LessonSlotLayer.LessonSlot.Index; }

        public Class CurClass { get => this.curClass; }
        public LessonSlot.Layer LessonSlotLayer { get => this.lessonSlotLayer; }
        public LessonSlot LessonSlot { get => this.lessonSlotLayer.LessonSlot; }
        public Course Course { get => this.course; }

        private Class curClass;
        private LessonSlot.Layer lessonSlotLayer;
        private Course course;

        public LessonState State;
        public EventCircle.EventCircleInstanceV2 EventCircleInstanceV2;
        public Lesson Lesson;
        public ProjectSchoolNs.WorldNs.MapFacility Facility;

        private LessonStateContext()
        {
        }

        /// <summary>
        /// Clears leftovers from an earlier use. course is not cleared here, but Take overwrites
        /// it.
        /// </summary>
        void IPoolObject.OnTake()
        {
            this.curClass = null;
            this.lessonSlotLayer = null;
            this.State = LessonState.Unknown;
            this.EventCircleInstanceV2 = null;
            this.Lesson = null;
            this.Facility = null;
        }

        /// <summary>
        /// Nothing is released on recycle, so references stay until the next take.
        /// </summary>
        void IPoolObject.OnRecycle()
        {
        }
    }
}
