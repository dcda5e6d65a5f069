/*
 * Fills a course tooltip: title and colours by unlock state, icon, category, description and class
 * progress, plus facility and furniture requirements, teacher certificates, the course appraisal
 * and warnings for a missing teacher or facility. Callers pass either a CourseTipsContext or a
 * lesson slot layer. SetData turns a layer into a context holding the course, the slot's class,
 * the layer's teacher and the layer itself. RefreshUI works out whether the appraisal may show,
 * then runs the Refresh helpers in sequence, and RefreshTeacherRequest decides the appraisal
 * panel's final visibility from that flag. The certificate block container is created on first use
 * and reused afterwards.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Graphic = UnityEngine.UI.Graphic;
using Image = UnityEngine.UI.Image;
using RectTransform = UnityEngine.RectTransform;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using Zennerix.School.CertificateSystem;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    //返回课程内容详细结构体
    public struct CourseTipsContext
    {
        public Course Course;
        public Class CurClass;
        public CharacterEntity Teacher;
        /// <summary>
        /// Null when the tooltip is opened without a lesson slot; in that case the appraisal and
        /// the warning panel are disabled.
        /// </summary>
        public CourseNs.LessonSlot.Layer LessonSlotLayer;
    }

    /// <summary>
    /// 课程提示TIPS
    /// </summary>
    public class CourseTips : DataUIBase<CourseTipsContext>, IDataWidget<CourseNs.LessonSlot.Layer>
    {
        [SerializeField] private Image pic;
        [SerializeField] private TextMeshProUGUI courseNameText;
        [SerializeField] private TextMeshProUGUI courseTypeText;
        [SerializeField] private TextMeshProUGUI courseDescribeText;
        [SerializeField] private TextMeshProUGUI progressText;
        [SerializeField] private SampleSlider progress;
        [SerializeField] private TextMeshProUGUI orgConditionText;
        [SerializeField] private TextMeshProUGUI furnitureConditionText;
        [SerializeField] private GameObject orgObject;
        [SerializeField] private GameObject certificateObject;
        [SerializeField] private GameObject furnitureObject;
        [SerializeField] private GameObject progressObject;
        [SerializeField] private Transform TechnologyCertificateBlockParent;
        [SerializeField] private CourseValueModifyerShower courseValueModifyerShower;
        [SerializeField] private GameObject courseValueModifyerShowerPanel;
        [SerializeField] private UnityEngine.UI.Image titleBG;
        [SerializeField] private GameObject warrningRoot;
        [SerializeField] private GameObject noTeacherGo;
        [SerializeField] private GameObject noFacilityGo;
        public Transform sourcesRoot;
        /// <summary>
        /// Created for the first course that needs certificate blocks and kept for later refreshes.
        /// </summary>
        FrameworkNs.UINs.SimpleElementContainer<TechnologyCertificateBlock> TechnologyCertificateBlocks;
        protected override void RefreshUI(CourseTipsContext data)
        {
            // A context without a course leaves all previously shown content unchanged.
            if (data.Course == null) return;
            var course = data.Course;
            var curClass = data.CurClass;
            var teacher = data.Teacher;
            // The appraisal needs a slot layer, a successful major lookup from LessonModule, a
            // teacher, a facility and a Normal slot type. Any failed check clears the flag.
            var showCourseAppraise = data.LessonSlotLayer != null;
            if (showCourseAppraise)
            {
                if (!FrameworkNs.Module<CourseNs.LessonModule>.Instance.TryGetMaxMajor(curClass, out var t,
                        out var v))
                {
                    showCourseAppraise = false;
                }
                if (teacher == null)
                {
                    showCourseAppraise = false;
                }
                if (data.LessonSlotLayer.GetFacility() == null)
                {
                    showCourseAppraise = false;
                }

                if (data.LessonSlotLayer.LessonSlot.SlotType != ProjectSchoolNs.CourseNs.ClassLessonSlotMask.Normal)
                {
                    showCourseAppraise = false;
                }
            }

            if (showCourseAppraise)
            {
                // The data is set here, but whether the shower is visible is decided later, in
                // RefreshTeacherRequest.
                courseValueModifyerShower.SetData(data.LessonSlotLayer);
            }

            Helpers.DestroyAllChild(this.sourcesRoot);
            if (data.Course.sources != null)
            {
                // Moves the sources block under this tooltip each refresh, after removing the old one.
                data.Course.sources.GetSourcesUIBlock().transform.SetParent(this.sourcesRoot);
            }
            // Unlocked courses use the normal palette. Locked ones use the bad colour with reduced
            // alpha and get a localised suffix appended to the name.
            if (Module<LessonModule>.Instance.CheckCourseIsUnlock(course))
            {
                titleBG.color = ColorPlatteUtil.GlobalTable.ModuleBG;
                courseNameText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                courseTypeText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                this.courseNameText.text =
                    course.GetCourseName();
            }
            else
            {
                titleBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_bad, 0.6f);
                courseNameText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                courseTypeText.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColor_bad, 0.8f);
                this.courseNameText.text =
                    course.GetCourseName() + Framework.I18nMgr.GetText("(未解锁)", "(未解锁)");
            }

            // Each helper shows or hides its own section, so all four must run on every refresh.
            RefreshCourseBasicInfo(course, curClass);
            RefreshFacilityRequest(course);
            RefreshCertificateRequest(teacher, course);
            RefreshTeacherRequest(course, showCourseAppraise, curClass);

            if (data.LessonSlotLayer != null)
            {
                bool hasTeacher = data.LessonSlotLayer.GetTeacher() != null;
                bool hasFacility = data.LessonSlotLayer.GetFacility() != null;
                // The warning root shows when either the teacher or the facility is missing, and
                // its children show which one. If both are missing, both children show.
                if (hasTeacher == false || hasFacility == false)
                {
                    warrningRoot.SetActive(true);
                    noTeacherGo.SetActive(!hasTeacher);
                    noFacilityGo.SetActive(!hasFacility);
                }
                else
                {
                    warrningRoot.SetActive(false);
                }
            }
            else
            {
                warrningRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Course priority: the preview course, replaced by the course in the slot's lesson state
        /// when LessonModule has one, then GetPreviewOrCourse when both are null.
        /// </summary>
        public void SetData(CourseNs.LessonSlot.Layer data)
        {
            var preCourse = data.PreviewCourse;
            if (FrameworkNs.Module<CourseNs.LessonModule>.Instance
               .TryGetLessonStataContextByLessonSlot(data.LessonSlot, out var lessonStataContext))
            {
                preCourse = lessonStataContext.Course;
            }
            
            if (preCourse == null)
            {
                preCourse = data.GetPreviewOrCourse();
            }
            
            this.SetData(new CourseTipsContext()
            {
                Course = preCourse,
                CurClass = data.LessonSlot.CurClass,
                Teacher = data.GetTeacher(),
                LessonSlotLayer = data
            });
        }

        private void RefreshCourseBasicInfo(ProjectSchoolNs.CourseNs.Course course, ProjectSchoolNs.OrganizationalNs.Class curClass)
        {
            this.pic.sprite = course.iconBig;
            this.courseTypeText.text = Framework.I18nMgr.GetFormartText("{0}课程", "{0}课程", TextTable.CategoryTypeText(course.categoryType));
            this.courseDescribeText.text = course.GetComment();
            // Without a class, the slider and text keep whatever the last course set;
            // RefreshTeacherRequest hides that section in this case.
            if (curClass != null)
            {
                this.progress.value = curClass.GetCourseProgress(course);
                this.progress.TargetValue = 1;
                // Progress is a fraction, so 0.456 floors to 45 and shows as 45%.
                this.progressText.text =
                    Mathf.FloorToInt(curClass.GetCourseProgress(course) * 100f).ToString("0") + "%";
            }
        }

        private void RefreshTeacherRequest(ProjectSchoolNs.CourseNs.Course course, bool showCourseAppraise, ProjectSchoolNs.OrganizationalNs.Class curClass)
        {
            // The progress section and the appraisal show only for a base course taught by a
            // teacher, and only when a class is present.
            if (curClass != null && course.courseTeacherType ==
                ProjectSchoolNs.CourseNs.CourseTeacherType.teacher && course.courseType ==  CourseType.BaseCourse)
            {
                progressObject.SetActive(true);
                this.courseValueModifyerShower.gameObject.SetActive(showCourseAppraise);
            }
            else
            {
                progressObject.SetActive(false);
                this.courseValueModifyerShower.gameObject.SetActive(false);
            }
        }

        private void RefreshCertificateRequest(CharacterEntity teacher, ProjectSchoolNs.CourseNs.Course course)
        {
            // Certificates are listed only when the course requires some and a teacher is known,
            // because each block is built against that teacher.
            if (course.Certificate.IsNullOrEmpty() == false && teacher != null)
            {
                this.certificateObject.SetActive(true);
                if (this.TechnologyCertificateBlocks == null)
                {
                    this.TechnologyCertificateBlocks = new SimpleElementContainer<TechnologyCertificateBlock>(
                        ObjectTable.GetUIPrefab<TechnologyCertificateBlock>("TechnologyCertificateBlock2")
                        , this.TechnologyCertificateBlockParent);
                }
                // Blocks are taken from the container within this scope, which is disposed at the
                // end of this branch.
                using var scope = this.TechnologyCertificateBlocks.InitVisibleElementByScope();
                for (int i = 0; i < course.Certificate.Length; i++)
                {
                    // Certificate ids with no data in CultivationModule are skipped and get no
                    // block.
                    if (FrameworkNs.Module<CultivationModule>.Instance
                       .TryGetCertificateData(course.Certificate[i], out CertificateData data))
                    {
                        //一个人只要有你相同的证书那么他就能开这门课
                        scope.TakeOne().SetData(teacher, data);
                    }
                }
            }
            else
            {
                certificateObject.SetActive(false);
            }
        }


        private void RefreshFacilityRequest(ProjectSchoolNs.CourseNs.Course course)
        {
            // Rally courses show no facility or furniture requirements.
            if (course.placeType != ProjectSchoolNs.CourseNs.CoursePlaceType.Rally)
            {
                if (course.FacilityConfigs == null || course.FacilityConfigs.Length <= 0)
                {
                    orgObject.SetActive(false);
                    furnitureObject.SetActive(false);
                    return;
                }

                this.orgObject.SetActive(true);

                bool faciliy, furniturr;
                // LessonModule reports separately whether the facility and the furniture
                // requirements are met, and each result drives its own text colour.
                FrameworkNs.Module<CourseNs.LessonModule>.Instance
                   .MeetFacilityRequirements(course.FacilityConfigs, out faciliy, out furniturr);

                if (faciliy)
                {
                    this.orgConditionText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else
                {
                    this.orgConditionText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }

                // Only the first facility config names the facility type, even when there are
                // several.
                this.orgConditionText.text = course.FacilityConfigs[0].FacilityType.FacilityTypeBlock.GetText();

                if (furniturr)
                {
                    this.furnitureConditionText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else
                {
                    this.furnitureConditionText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }


                // After the loop, this flag reflects the last config examined, or the one that
                // broke the loop.
                bool needShowFurnitureRequest = true;
                foreach (var item in course.FacilityConfigs)
                {
                    if (item.UseFurnitureId)
                    {
                        // A furniture-id config with id 0 counts as no requirement, and the loop
                        // moves on.
                        if (item.FurnitureId == 0)
                        {
                            needShowFurnitureRequest = false;
                            continue;
                        }

                        needShowFurnitureRequest = true;
                        this.furnitureObject.SetActive(true);
                        this.furnitureConditionText.gameObject.SetActive(true);
                        // If no template is found, the text keeps its previous value.
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(
                                item.FurnitureId, out PlaceableBase placebase))
                        {
                            this.furnitureConditionText.text = placebase.GetFurnitureName();
                        }
                        // A specific furniture id takes precedence, and later configs are not
                        // examined.
                        break;
                    }
                    else if (item.FurnitureType.furnitureTypeBlock.ID != 0)
                    {
                        needShowFurnitureRequest = true;
                        this.furnitureObject.SetActive(true);
                        this.furnitureConditionText.gameObject.SetActive(true);
                        this.furnitureConditionText.text = item.FurnitureType.furnitureTypeBlock.GetText();
                    }
                    else
                    {
                        needShowFurnitureRequest = false;
                    }
                }

                // Every path that sets the flag to true has already activated the furniture
                // section.
                if (needShowFurnitureRequest)
                {
                    return;
                }

                this.furnitureObject.SetActive(false);
                return;
            }

            this.orgObject.SetActive(false);
            this.furnitureObject.SetActive(false);
        }
    }
}
