/*
 * Widget that explains why a scheduled lesson cannot take place and offers a way out. RefreshUI
 * reads the lesson slot's active layer and its course and facility, hides every optional part, and
 * then shows one of several messages. With no facility it shows a missing classroom, a missing
 * facility with one build block per possible facility, or a locked course with a button to the
 * technology tree. With a closed facility it shows a block that selects that facility on the map.
 * Finally it asks the parent layout to rebuild.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.MissionSystem
{
    public class NoClassRoomUIWidget : DataUIBase<NoClassRoomUIWidget.IssueData>
    {
        public struct IssueData
        {
            public LessonSlot lessonSlot;
        }

        public TextMeshProUGUI WarningTitle;
        public TextMeshProUGUI Title;

        public TextMeshProUGUI info;

        public Button unlockButton;

        public GameObject unlockCoursePanel;

        public GameObject buildRoot;
        public GameObject buildWidget;
        public Image courseIcon;
        public TextMeshProUGUI courseName;
        public Image courseColorBar;

        /// <summary>
        /// With no lesson slot or no active layer it returns early, before the hide-all step, so
        /// the parts shown by a previous refresh stay visible.
        /// </summary>
        protected override void RefreshUI(IssueData data)
        {
            if (data.lessonSlot == null)
            {
                return;
            }
            Title.text = "课程无法进行:".GetText();
            var layer = data.lessonSlot.ActiveLayer;
            if (layer == null)
            {
                return;
            }
            // The course is taken from the layer's preview or current course. The facility may be
            // null, which selects the first branch below.
            var course = layer.GetPreviewOrCourse();
            var fac = layer.GetFacility();

            //先隐藏全部
            unlockCoursePanel.SetActive(false);
            buildWidget.SetActive(false);
            buildRoot.SetActive(false);
            // Clears the build blocks made by a previous refresh, so blocks do not build up across
            // calls.
            Helpers.DestroyAllChild(buildRoot.transform);
            unlockButton.gameObject.SetActive(false);

            // A layer that has a facility which is open matches neither branch, so only the title
            // and the hidden state are left.
            if (fac == null)
            {
                switch (course.placeType)
                {
                    case CoursePlaceType.mainClassRoom:
                        WarningTitle.text = "没有找到班级教室".GetText();
                        WarningTitle.text += "\n" + "需要:班级教室可到达".GetText();
                        break;
                    case CoursePlaceType.facility:
                        var configs = course.FacilityConfigs;
                        // A facility course with no facility configs leaves the build area hidden
                        // and shows no warning.
                        if (configs == null || configs.Length <= 0)
                        {
                            break;
                        }

                        buildRoot.SetActive(true);
                        var module = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance;

                        // Only the first config's facility type decides between the
                        // missing-facility message and the locked-course message.
                        if (Module<ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.IsUnlockFacility(course.FacilityConfigs[0].FacilityType.FacilityTypeID))
                        {
                            WarningTitle.text = "缺少授课设施".GetText();
                            buildWidget.SetActive(true);
                            // The info text names at most the first two facility types, while the
                            // loop below makes a block for every config that has a template.
                            if (course.FacilityConfigs.Length == 1)
                            {
                                info.text = "需要:{0}".GetFormartText(course.FacilityConfigs[0].FacilityType.FacilityTypeBlock.GetText());
                            }
                            else if (course.FacilityConfigs.Length > 1)
                            {
                                info.text = "需要:{0}或{1}".GetFormartText(
                                    course.FacilityConfigs[0].FacilityType.FacilityTypeBlock.GetText(),
                                    course.FacilityConfigs[1].FacilityType.FacilityTypeBlock.GetText());
                            }

                            for (int i = 0; i < course.FacilityConfigs.Length; i++)
                            {
                                var config = course.FacilityConfigs[i];
                                // Configs whose facility type has no template are skipped and get
                                // no block.
                                if (module.FacilitySubModule.TryGetFacilityTemplateByType(config.FacilityType, out var needFacility))
                                {
                                    NoClassRoomBlock block = ObjectTable.GetUIDataInstanceComponment<NoClassRoomBlock>("NoClassRoomBlock", UILayer.TopUI, buildRoot.transform);
                                    block.icon.sprite = needFacility.IconBig;
                                    block.BG.sprite = needFacility.Pic;
                                    block.Name.text = needFacility.GetFacilityName();
                                    block.buildButton.gameObject.SetActive(true);
                                    // Listeners are cleared before adding, so the button carries
                                    // only this handler.
                                    block.buildButton.onClick.RemoveAllListeners();
                                    block.buttonText.text = "前往建造".GetText();
                                    // The click resets the UI state stack, opens the build panel
                                    // on the facility page and shows the needed facility by its
                                    // Id.
                                    block.buildButton.onClick.AddListener(() =>
                                    {
                                        UI_Main.Instance.PopAllStates();
                                        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                                        UI_Main.Instance.BuildPanel.SetPage("设施面板");
                                        UI_Main.Instance.BuildPanel.facilityPartPage.ShowElement(needFacility.Id.ToString());
                                    });
                                    block.transform.SetParent(buildRoot.transform);
                                    block.transform.localScale = Vector3.one;
                                }
                            }
                        }
                        else
                        {
                            WarningTitle.text = "课程未解锁".GetText();
                            // Hides the whole parent of the info text, not just the label, for the
                            // locked-course case.
                            info.transform.parent.gameObject.SetActive(false);
                            courseIcon.sprite = course.icon;
                            courseName.text = course.GetCourseName();
                            courseColorBar.color = course.courseColor;

                            unlockCoursePanel.SetActive(true);
                            unlockButton.gameObject.SetActive(true);
                            unlockButton.onClick.RemoveAllListeners();
                            unlockButton.onClick.AddListener(GoToTechnologyTree);
                        }
                        break;
                    case CoursePlaceType.outside:
                    case CoursePlaceType.any:
                    case CoursePlaceType.club:
                        break;
                }
            }
            else if (!fac.IsOpen)
            {
                // The facility exists but is not open. Only the classroom and facility place types
                // show anything.
                switch (course.placeType)
                {
                    case CoursePlaceType.mainClassRoom:
                        WarningTitle.text = "无法到达班级教室".GetText();
                        break;
                    case CoursePlaceType.facility:
                        buildWidget.SetActive(true);
                        buildRoot.SetActive(true);
                        WarningTitle.text = "{0}未开启".GetFormartText(fac.Facility.facilityType.FacilityTypeBlock.GetText());
                        info.text = "需要:{0}".GetFormartText(fac.Facility.facilityType.FacilityTypeBlock.GetText());
                        var widget = ObjectTable.GetUIDataInstanceComponment<NoClassRoomBlock>("NoClassRoomBlock", UILayer.TopUI, buildRoot.transform);
                        widget.icon.sprite = fac.Facility.IconBig;
                        widget.BG.sprite = fac.Facility.Pic;
                        widget.Name.text = fac.Facility.GetFacilityName();
                        widget.buttonText.text = "前往查看".GetText();
                        widget.buildButton.gameObject.SetActive(true);
                        widget.buildButton.onClick.RemoveAllListeners();
                        // The view button selects the facility's owner on the map, and does not
                        // switch panels.
                        widget.buildButton.onClick.AddListener(() =>
                        {
                            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(fac.Owner);
                        });
                        widget.transform.SetParent(buildRoot.transform);
                        widget.transform.localScale = Vector3.one;
                        break;
                    case CoursePlaceType.outside:
                    case CoursePlaceType.any:
                    case CoursePlaceType.club:
                        break;
                }
            }
            // The cast assumes the parent is a RectTransform. The rebuild lets the parent layout
            // resize after blocks are added or hidden.
            if (transform.parent != null)
            {
                UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform.parent);
            }
        }

        private void GoToBuildPanel()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
            UI_Main.Instance.BuildPanel.SetPage("设施面板");
        }
        /// <summary>
        /// Clears the UI state stack before pushing the technology panel, so it opens on its own.
        /// </summary>
        private void GoToTechnologyTree()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
        }
    }
}
