/*
 * Shows one club course: RefreshUI puts the course's large icon and its name on the widget, and
 * does nothing when the context or its course is null. The reward container is created on the
 * first refresh from the serialized prefab and parent, and is reused afterwards.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// Data handed to the widget; only Course is read.
    /// </summary>
    public class ClubCourseUIWidgetContext
    {
        public Course Course;
    }

    public class ClubCourseUIWidget : DataUIWidgetBase<ClubCourseUIWidgetContext>
    {
        [SerializeField]
        Image courseIconImg;
        [SerializeField]
        TMP_Text courseNameTxt;
        [SerializeField]
        private RectTransform rewardParent;
        [SerializeField]
        private SimpleContentUI rewardPrefab;

        private SimpleElementContainer<SimpleContentUI> rewards;

        protected override void RefreshUI(ClubCourseUIWidgetContext data)
        {
            if (data == null)
            {
                return;
            }
            if (data.Course == null)
            {
                return;
            }
            courseIconImg.sprite = data.Course.iconBig;
            courseNameTxt.text = data.Course.GetCourseName();
            if (rewards == null)
            {
                rewards = new SimpleElementContainer<SimpleContentUI>(rewardPrefab, rewardParent);
            }
            using (var scope = rewards.InitVisibleElementByScope())
            {
            }
        }
    }
}
