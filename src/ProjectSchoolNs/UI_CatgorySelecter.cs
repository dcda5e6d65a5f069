/*
 * Lets the player pick one of four course categories with toggles. When a toggle turns on, its
 * listener stores the matching CategoryType in type and invokes onTypeChanged. SetData sets type
 * and switches on the matching toggle before it stores the new callback.
 */
using System;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    ///<summary>
    ///课程类型选择器
    ///</summary>
    public class UI_CatgorySelecter : MonoBehaviour
    {
        /// <summary>
        /// 当前课程类型
        /// </summary>
        public CourseNs.CategoryType type;
        /// <summary>
        /// 课程类型改变时触发
        /// </summary>
        public Action<CategoryType> onTypeChanged;
        
        public ToggleGroup group;
        public Toggle scienceToggle;
        public Toggle cultureToggle;
        public Toggle sportsToggle;
        public Toggle artsToggle;

        private void Awake()
        {
            // Listeners are added once in Awake, so SetData only swaps the callback and never
            // stacks listeners.
            scienceToggle.onValueChanged.AddListener(OnSetScience);
            cultureToggle.onValueChanged.AddListener(OnSetCulture);
            sportsToggle.onValueChanged.AddListener(OnSetSports);
            artsToggle.onValueChanged.AddListener(OnSetarts);
        }

        private void OnSetScience(bool arg0)
        {
            // Toggles report both on and off, and only the toggle turning on updates type, so one
            // switch invokes the callback once.
            if (arg0)
            {
                type = CategoryType.science;
                onTypeChanged?.Invoke(type);
            }
        }

        private void OnSetCulture(bool arg0)
        {
            if (arg0)
            {
                type = CategoryType.culture;
                onTypeChanged?.Invoke(type);
            }
        }

        private void OnSetSports(bool arg0)
        {
            if (arg0)
            {
                type = CategoryType.sports;
                onTypeChanged?.Invoke(type);
            }
        }

        private void OnSetarts(bool arg0)
        {
            if (arg0)
            {
                type = CategoryType.arts;
                onTypeChanged?.Invoke(type);
            }
        }

        /// <summary>
        /// The callback is assigned last. If switching the toggle here raises its listener, the
        /// previously held callback is notified, or nothing on the first call. A category with no
        /// case leaves every toggle as it was.
        /// </summary>
        public void SetData(CategoryType type, Action<CategoryType> onTypeChanged)
        {
            this.type = type;
            switch (type)
            {
                case CategoryType.science:
                    scienceToggle.isOn = true;
                    break;
                case CategoryType.culture:
                    cultureToggle.isOn = true;
                    break;
                case CategoryType.sports:
                    sportsToggle.isOn = true;
                    break;
                case CategoryType.arts:
                    artsToggle.isOn = true;
                    break;
            }
            this.onTypeChanged = onTypeChanged;
        }
    }
}
