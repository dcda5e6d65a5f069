/*
 * Lets the player pay to change a student source's target major. SetData stores the modifier and
 * the source, writes the description, builds up to three candidate majors with GenMajorSelection,
 * fills the blocks, and shows the cost. Each of the three buttons calls TrySelect with its index.
 * TrySelect opens a confirm box showing current → chosen along with the cost; confirming calls
 * modifyer.SelectMajor, shows a success message and pops the UI state.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class TargetMajorSelectPanel : UIPanelBase
    {
        public TMP_Text title;
        public TMP_Text content;

        public SchoolCurrencyGroupUI              group;
        public TargetSchoolMajorTips[]            Blocks;
        public Button[]                           SelectionButtons;
        public MajorModifyer                      modifyer;
        public StudentSourceInstance              studentSource;
        public TargetMajorItem[]                  selectionMajor;
        public TargetMajorItem currentSelect;

        void Start()
        {
            title.text = FrameworkNs.Framework.I18nMgr.GetText(
                "更改目标志愿");
            // Each of the three buttons maps to the selectionMajor slot with the same index, so
            // SelectionButtons needs at least three entries.
            SelectionButtons[0].onClick.AddListener(
                () => { TrySelect(0); });
            SelectionButtons[1].onClick.AddListener(
                () => { TrySelect(1); });
            SelectionButtons[2].onClick.AddListener(
                () => { TrySelect(2); });
        }

        /// <summary>
        /// currentSelect can be null when fewer than three candidates were found; RefreshSelection
        /// hides the blocks for such slots.
        /// </summary>
        void TrySelect(int i)
        {
            currentSelect = selectionMajor[i];
            string title = modifyer.nameI18n.GetText();
            string mes   =
                FrameworkNs.Framework.I18nMgr.GetFormartText("key投资志愿",
                                                           "是否要投资将该生源点的目标志愿？\n<color=#248C00>{0}>>{1}</color>",
                                                           studentSource
                                                              .targetMajor
                                                              .GetName(),
                                                           currentSelect
                                                              .GetName());

            // The cost display is looked up inside the box built from the "CommonMessageBox_cost"
            // template, and it is only filled if one is found.
            var cost = CommonMessageBox.NewBox(
                title, mes,
                "removeIcon",
                new[]
                {
                    CommonButton.NewConfirmConfigPositive(
                        () =>
                        {
                            modifyer.SelectMajor(currentSelect, studentSource);
                            CommonMessageBox.NewSoftMessageBoxV2(
                                FrameworkNs.Framework.I18nMgr.GetText("投资成功"),
                                FrameworkNs.Framework.I18nMgr.GetText(
                                    "key投资志愿成功",
                                    "感谢出资！生源点的<color=#248C00>志愿目标</color>变更了"),
                                SpriteTable.GetSprite(
                                    "Icon_入学申请"));
                            // Popping the UI state after a successful change leaves this panel.
                            UI_Main.Instance.PopState();
                        }),
                    CommonButton.NewCancelConfig()
                },
                true, null, "CommonMessageBox_cost")
                          .GetComponentInChildren<SchoolCurrencyGroupUI>();
            if (cost)
            {
                cost.SetData(modifyer.GetCost(studentSource));
            }
        }

        public void SetData(MajorModifyer modifyer,
                            StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            this.modifyer      = modifyer;
            string admMajorName = studentSource.config.siteNameI18n.GetText();
            content.text = FrameworkNs.Framework.I18nMgr.GetFormartText(
                "key生源点修改目标志愿panel描述",
                "要更改{0}将来的志愿？来选择一个<color=#DC5A5A>目标大学</color>吧！",
                admMajorName);
            GenMajorSelection();
            RefreshSelection();

            group.SetData(this.modifyer.GetCost(studentSource));
        }

        /// <summary>
        /// Finds the dominant category among the four categories (enum values 0 to 3) of the
        /// current target major's requirement, skipping zeros. A tie with the current maximum
        /// switches to the later category on a 50% coin flip. For example, if categories 1 and 2
        /// both require 50, category 2 wins half the time. If every value is 0, the category stays
        /// arts.
        /// </summary>
        void GenMajorSelection()
        {
            var targetMajor = Module<TargetMajorModule>.Instance
                            .GetTargetMajor(studentSource.targetMajor.id);
            var currentReq = targetMajor.requirement;
            float maxValue = 0;
            CategoryType categoryType = CategoryType.arts;
            for (int i = 0; i < 4; i++)
            {
                float value = currentReq.GetValueFromType((CategoryType)i);
                if (value == 0) continue;
                if (value > maxValue)
                {
                    categoryType = (CategoryType)i;
                    maxValue     = value;
                }
                else if (value == maxValue)
                {
                    var r = Random.Range(0, 2);
                    if (r == 0)
                    {
                        categoryType = (CategoryType)i;
                        maxValue     = value;
                    }
                }
            }

            List<(float value, TargetMajorItem seleciton)> sortList =
                new List<(float, TargetMajorItem)>();

            // The recommended major is the one whose id is the current id plus 100. It gets
            // float.MaxValue so it always sorts first.
            var recommond =
                Module<TargetMajorModule>.Instance
                                    .GetTargetMajor(
                                         studentSource.targetMajor.id + 100);
            sortList.Add((float.MaxValue, recommond));
            foreach (var item in Module<TargetMajorModule>.Instance
                                                     .targetMajorItemDict)
            {
                // Other candidates are majors exactly one difficulty higher, scored by their
                // requirement in the dominant category; a zero requirement excludes a candidate.
                if (item.Value.difficulty == targetMajor.difficulty + 1 &&
                    item.Value != recommond)
                {
                    float value =
                        item.Value.requirement.GetValueFromType(categoryType);
                    if (value == 0) continue;
                    sortList.Add(new(value, item.Value));
                }
            }

            // Sorted in descending order of score; the top three go into a fresh array, and unused
            // slots stay null.
            sortList.Sort((a, b) => b.value.CompareTo(a.value));
            selectionMajor = new TargetMajorItem[3];
            for (int j = 0; j < Mathf.Min(sortList.Count, 3); j++)
            {
                selectionMajor[j] = sortList[j].seleciton;
            }
        }

        /// <summary>
        /// Blocks for null slots are hidden by deactivating their parent object.
        /// </summary>
        void RefreshSelection()
        {
            for (int i = 0; i < selectionMajor.Length; i++)
            {
                if (selectionMajor[i] != null)
                {
                    Blocks[i].SetData(studentSource, selectionMajor[i]);
                }
                else
                {
                    Blocks[i].transform.parent.gameObject.SetActive(false);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
