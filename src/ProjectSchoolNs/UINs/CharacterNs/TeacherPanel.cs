/*
 * Teacher version of the staff panel: it reads the teacher sub-module's list and adds four
 * category tabs. Each tab switches the base to category display and refreshes.
 * RefreshDisplayByCategory then names the group and adds only the teachers of the chosen category.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

    using FrameworkNs;
    using FrameworkNs.UINs;
    using Framework = FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class TeacherPanel : StaffPanelBase
    {
        //分类器
        [SerializeField]
        private TabTitle scienceTeacherRoot;
        [SerializeField]
        private TabTitle cultureTeacherRoot;
        [SerializeField]
        private TabTitle sportsTeacherRoot;
        [SerializeField]
        private TabTitle artsTeacherRoot;

        private CategoryType categoryType;

        /// <summary>
        /// Also decides which OnStaffCountChanged event the base subscribes to.
        /// </summary>
        protected override StaffSubModuleBase subModule => Module<CharacterModule>.Instance.TeacherSubModule;

        protected override void Awake()
        {
            base.Awake();
            // Each tab passes its own fixed category to the shared selector through a lambda.
            scienceTeacherRoot.Events.OnOpened.AddListener(() => SelectTeacherCategoryType(CategoryType.science));
            cultureTeacherRoot.Events.OnOpened.AddListener(() => SelectTeacherCategoryType(CategoryType.culture));
            sportsTeacherRoot.Events.OnOpened.AddListener(() => SelectTeacherCategoryType(CategoryType.sports));
            artsTeacherRoot.Events.OnOpened.AddListener(() => SelectTeacherCategoryType(CategoryType.arts));
        }
        private void SelectTeacherCategoryType(CategoryType categoryType)
        {
            // The category must be stored before RefreshData, because RefreshData calls back into
            // RefreshDisplayByCategory.
            displayType = DisplayType.CategoryType;
            this.categoryType = categoryType;
            RefreshData();
        }

        protected override void RefreshDisplayByCategory()
        {
            // The base has already cleared the group, so this method only renames it and adds
            // members.
            currentCharacterGroup.GroupName = TextTable.CategoryTypeText(categoryType) + Framework.I18nMgr.GetText("教师");
            foreach (CharacterEntity characterEntity in staffList)
            {
                // The cast requires every entry in the teacher staff list to have a Teacher job.
                // Any other job type would throw an InvalidCastException.
                if (((Teacher)characterEntity.CharacterInfo.Job).CategoryType == categoryType)
                {
                    currentCharacterGroup.Add(characterEntity);
                }
            }
        }

        protected override void OpenRecruitPanel()
        {
            UI_Main.OpenTeacherRecruitPanel();
        }
    }
}
