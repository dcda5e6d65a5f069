/*
 * Fills a character info panel from either a Character or a CharacterEntity. SetData releases the
 * salary listener on the previously shown staff and resolves the Character. It shows the icon and
 * profile widget, hides the job-specific widgets, then turns back on only those that fit the job
 * type matched by the switch. For staff it subscribes RefreshSalary to the salary-change event, so
 * later salary changes rewrite the salary text while the panel is active. Last, it rebuilds the
 * child layout groups so the changed set of visible widgets is laid out again.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine.Serialization;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
namespace ProjectSchoolNs
{
    public class CharacterUIInfoHq : UIInfoBoxHQ
    {
        /// <summary>
        /// Character currently shown. It is set by SetData and read by RefreshSalary, and the next
        /// SetData uses it to find the staff whose salary event must be released.
        /// </summary>
        public Character character;
        [SerializeField]
        TextMeshProUGUI salaryText;
        [SerializeField]
        TextMeshProUGUI levelText;
        [SerializeField]
        Image levelBG;

        //其实这里的character是一个基础的component，和真正的所有实际类型的characterUIInfo应该分离
        public CharacterIconAndProfileWidget characterIconAndProfile;//角色头像和基本信息
        [FormerlySerializedAs("characterIconAbilityModule")]
        public CharacterAbilityWidgetV2 characterIconAbilityWidget;//角色basic data
        public StudentPanelTargetSchoolWidget studentPanelTargetSchoolWidget;//目标学校校代码？
        [FormerlySerializedAs("characterSecondPropertyModule")]
        public CharacterSecondPropertyWidgetV2 characterSecondPropertyWidget;//角色节操Father feeling?
        [FormerlySerializedAs("characterTagModule")]
        public CharacterTagWidget characterTagWidget;//角色职业 标签

        [FormerlySerializedAs("teacherAbilityPropertyModule")]
        public TeacherAbilityWidgetV2 teacherAbilityPropertyWidget;
        public ProjectSchoolNs.UINs.StaffAbilityWidget staffAbilityWidget;//角色职员职业细化属性
        [FormerlySerializedAs("teacherCertificateModule")]
        public StaffCertificateWidget teacherCertificateWidget;//职员证书
        [FormerlySerializedAs("npcDescriptionModule")]
        public CharacterDescriptionWidgetV2 npcDescriptionWidget;
        [FormerlySerializedAs("characterStressWidget")]
        public CharacterStressWidget characterStressWidget;//角色压力详情界面

        public LittleGreenStudentTips greenTips;//工作时长详情提示界面
        public TeacherTeachTips teacherTeachTips;//教师授课详情提示界面
        public StudentRecommendUIWidget StudentRecommendUIWidget;//学生推荐列表

        // 填装，填入
        public override void SetData(object data)
        {
            // This unsubscribe pairs with the += in the Staff case. Showing the same staff twice
            // removes and then re-adds the handler, leaving one subscription, and switching to
            // another character leaves none on the old one.
            if (character != null && character.Job is Staff previousStaff)
            {
                previousStaff.onsalaryChanged -= RefreshSalary;
            }
            // After the base call, character is resolved by exact type. Any other type, including
            // a subclass of either, falls through both branches and leaves character as it was,
            // and a null data throws at GetType.
            base.SetData(data);
            
            // 类型判断保证控件专一性，但实际上也是对控件专业性的一种束缚，扩展性差
            // 但是角色系统本来扩展性都不好，所以无所谓了
            if (data.GetType() == typeof(Character))
            {
                character = (Character)data;
            }
            else if (data.GetType() == typeof(CharacterEntity))
            {
                character = ((CharacterEntity)data).CharacterInfo;
            }

            // The icon and profile widget is shown and filled on every call, whatever the job.
            characterIconAndProfile.gameObject.SetActive(true);
            characterIconAndProfile.SetData(character);

            //初始化UIInfo
            characterIconAbilityWidget.gameObject.SetActive(false);
            // These widgets start hidden so that ones left on for the previous character are
            // turned off unless the matching case below enables them again.
            characterSecondPropertyWidget.gameObject.SetActive(false);
            characterTagWidget.gameObject.SetActive(false);

            teacherAbilityPropertyWidget.gameObject.SetActive(false);
            staffAbilityWidget.gameObject.SetActive(false);
            characterStressWidget.gameObject.SetActive(false);
            teacherCertificateWidget.gameObject.SetActive(false);
            npcDescriptionWidget?.gameObject.SetActive(false);
            salaryText.gameObject.SetActive(false);
            greenTips.gameObject.SetActive(false);
            teacherTeachTips.gameObject.SetActive(false);
            if (StudentRecommendUIWidget)
            {
                StudentRecommendUIWidget.gameObject.SetActive(false);
            }

            // A job type with no case here leaves the widgets hidden above still hidden.
            switch (character.Job)
            {
                //如果是学生类型
                case Student student:
                    levelBG.gameObject.SetActive(false);
                    salaryText.gameObject.SetActive(true);
                    // A student's fee is shown as income in the good color, e.g. a fee of 300
                    // reads +￥300.
                    salaryText.text = "+￥" + student.fee;
                    salaryText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;

                    characterTagWidget.gameObject.SetActive(true);
                    characterTagWidget.SetData(character);//给标签赋值

                    characterIconAbilityWidget.gameObject.SetActive(true);
                    characterIconAbilityWidget.SetData(character);//基础数值

                    // This widget is filled, but its active state is not changed here.
                    studentPanelTargetSchoolWidget.SetData(character);//目标学院代码提示
                    
                    characterSecondPropertyWidget.gameObject.SetActive(true);
                    characterSecondPropertyWidget.SetData(character);//给学生的节操赋值

                    if (StudentRecommendUIWidget)
                    {
                        StudentRecommendUIWidget.SetData(character);
                    }
                    break;
                case Staff staff:
                    // The level badge is shown only when levelText is assigned; the rank is
                    // written as plain text and picks the badge color.
                    if (levelText)
                    {
                        levelBG.gameObject.SetActive(true);
                        levelText.text = string.Format("{0}", staff.rank);
                        levelBG.color = ColorPlatteUtil.GetTeacherLevelColor(staff.rank);
                    }


                    salaryText.gameObject.SetActive(true);
                    // Staff salary is shown as an expense in the bad color, e.g. a Salary of 500
                    // reads -￥500.
                    salaryText.text = "-￥" + staff.Salary;
                    //new回调写法，取消就是-=
                    staff.onsalaryChanged += RefreshSalary;
                    salaryText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;

                    characterTagWidget.gameObject.SetActive(true);
                    characterTagWidget.SetData(character);//Staff的tag

                    staffAbilityWidget.gameObject.SetActive(true);
                    staffAbilityWidget.SetData(character);//Staff的职业细分属性

                    characterStressWidget.gameObject.SetActive(true);
                    characterStressWidget.SetData(character);//压力

                    teacherCertificateWidget.gameObject.SetActive(true);
                    teacherCertificateWidget.SetData(character);//资格证

                    break;
                //如果是NPC
                case NPC npc:
                    //还是显示TEXT类型的角色简介 
                    npcDescriptionWidget.gameObject.SetActive(true);
                    npcDescriptionWidget.SetData(character);
                    break;
                //猫猫
                case Cat cat:
                    // The cat case also turns off the level badge, which the reset above does not
                    // touch.
                    levelBG.gameObject.SetActive(false);
                    salaryText.gameObject.SetActive(false);
                    characterTagWidget.gameObject.SetActive(false);
                    characterIconAbilityWidget.gameObject.SetActive(false);
                    characterSecondPropertyWidget.gameObject.SetActive(false);
                    break;
            }

            // Toggling each LayoutGroup off and on makes it recompute its layout for the widgets
            // just shown or hidden. GetComponentsInChildren without arguments returns only groups
            // on active objects.
            foreach (LayoutGroup lg in transform.GetComponentsInChildren<LayoutGroup>())
            {
                lg.enabled = false;
                lg.enabled = true;
            }
        }

        /// <summary>
        /// Handler for the staff salary event. It updates only while the panel is active in the
        /// hierarchy and ignores non-staff characters, so a hidden panel keeps its old text until
        /// the next SetData rewrites it.
        /// </summary>
        private void RefreshSalary()
        {
            if (gameObject.activeInHierarchy)
            {
                switch (character.Job)
                {
                    case Staff staff:
                        salaryText.gameObject.SetActive(true);
                        salaryText.text = "-￥" + staff.Salary;
                        salaryText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        break;
                }
            }
        }
    }

}
