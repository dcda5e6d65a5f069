/*
 * Compact block for one target major of a student source. SetData fills its name, icon,
 * per-category requirement chart and difficulty icon. When a tooltip is requested, it builds a
 * TargetSchoolMajorTips from the same source and major.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class TargetSchoolMajorUIBlock:MonoBehaviour , I_Tipsable
    {
        public TextMeshProUGUI majorNameText;
        public Image majorIcon;
        [SerializeField]
        private LevelSlider courseDistribution;
        [SerializeField]
        private Image majorLevelIcon;
        StudentSourceInstance studentSource;
        MajorNs.TargetMajorItem major;
        /// <summary>
        /// Both references are stored before the null checks. With either one null, nothing is
        /// drawn and GetTipsData returns null.
        /// </summary>
        public void SetData(StudentSourceInstance studentSource, MajorNs.TargetMajorItem major)
        {
            this.studentSource = studentSource;
            this.major = major;
            if (studentSource == null)
            {
                Debug.LogError("没有生源");
                return;
            }
            if (major == null)
            {
                Debug.LogError("没有专业");
                return;
            }
            majorNameText.text = major.GetName();
            majorIcon.sprite = major.icon;
            
            // Pooled list, returned to the pool when the method ends, so it only lives through the
            // chart fill.
            using var scope = CollectionPool.GetCollectionScope<List<LevelSliderWeightItem>>(out var items);
            // One weighted entry per category type, in the same form as the tooltip's chart.
            foreach (var type in ClassLessonPlan.CategoryTypes)
            {
                float value = major.FinalrequirementStruct.GetValueFromType(type);
                items.Add(new LevelSliderWeightItem()
                {
                    Icon = SpriteTable.GetCatgoryIcon(type, SpriteTable.Size.small),
                    Color = ColorPlatteUtil.GetCategoryTypeColor(type),
                    ShowTitle = true,
                    Title = value.ToString("0"),
                    Weight = value
                });
            }

            if (courseDistribution)
            {
                courseDistribution.SetTitleByWeight(items);
            }
            majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[major.difficulty];
            majorLevelIcon.SetNativeSize();
        }

        /// <summary>
        /// Builds a new tooltip instance on each request, with no parent, and fills it with the
        /// stored source and major. It returns null until SetData has stored both.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            if (studentSource == null)
            {
                return null;
            }
            if (major == null)
            {
                return null;
            }
            var tipsblock = Zennerix.ObjectTable.GetUIDataInstanceComponment<TargetSchoolMajorTips>(
                "", UILayer.MiddleUI, null);
            tipsblock.SetData(studentSource, major);
            return tipsblock.gameObject;
        }
    }
}
