/*
 * Fills a message box with one toggle block per class of the given grade, ticking the classes
 * already in curClass. Classes are ordered and flagged as recommended by how their students'
 * sources match the pipeline's source. The selected property reads the ticked toggles back. When
 * the grade has no classes, the box's first button is hidden and emptyButton instead closes the
 * box and starts building a new organization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Helpers2;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    //使用这个界面的有：部门，社团

    /// <summary>
    /// 选择班级
    /// </summary>
    // 这个类比较特殊，由于兼容阶段流程选择班级，参数需要额外绑定TeachingPipeline
    // 允许选择多个班级
    public class ChooseClassMessageBox : MonoBehaviour
    {
        private List<TeachingPipelineClassCandidateBlock> blocks = new();
        public GameObject empty;
        public Button emptyButton;
        public Transform classContainer;
        public Button sortByMajorButton;

        /// <summary>
        /// Rebuilt on each read from the current toggle states, in display order.
        /// </summary>
        public List<Class> selected
        {
            get
            {
                List<Class> res = new List<Class>();
                foreach (var VARIABLE in blocks)
                {
                    if (VARIABLE.toggle.isOn)
                    {
                        res.Add(VARIABLE.curClass);
                    }
                }

                return res;
            }
        }

        public void SetData(int grade, List<Class> curClass, TeachingPipeline pipeline, CommonMessageBox box)
        {
            // Lazy query; it is enumerated once by Any and again by the sort below.
            var organs = Module<OrganizationModule>.Instance.ClassSubModule.ClassList.Where(c => c.gridLevel == grade);
            bool isEmpty = !organs.Any();
            empty.SetActive(isEmpty);
            if (isEmpty)
            {
                // Hides the first child of the box's button row, since there is no class to
                // confirm.
                box.ButtonRoot.GetChild(0).gameObject.SetActive(false);
            }

            classContainer.DestroyAllChild();

            //计算推荐班级
            Dictionary<StudentSourceInstance, int> tempDict = new Dictionary<StudentSourceInstance, int>();
            HashSet<Class> recommned = new HashSet<Class>();
            // The sort key also fills recommned as a side effect. The keys are computed when the
            // foreach below starts enumerating, all before the first block is made, so recommned
            // is complete when the blocks read it. An empty class gets key 1000 and is always
            // recommended.
            IOrderedEnumerable<Class> sortedOrgans = organs.OrderByDescending(c =>
            {
                if (c.ClassMember.MemberCount == 0)
                {
                    recommned.Add(c);
                    return 1000;
                }

                c.ClassMember.GetMembers();

                // One dictionary is reused for every class, so it must be cleared first.
                tempDict.Clear();
                foreach (var mb in c.ClassMember.GetMembers())
                {
                    if (mb.Job is Student st)
                    {
                        tempDict.AddValue(st.studentSource, 1);
                    }
                }

                // A class is recommended when the pipeline's source is the most common source
                // among its students. Example: two students from that source and one from another
                // marks it recommended, with key 2.
                if (tempDict.MaxOne(pair => pair.Value).Key == pipeline.studentSource)
                {
                    recommned.Add(c);
                }

                return tempDict.TryGet(pipeline.studentSource);
            });

            blocks.Clear();
            foreach (var organ in sortedOrgans)
            {
                var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<TeachingPipelineClassCandidateBlock>("",
                    UILayer.MiddleUI, classContainer);
                block.toggle.isOn = curClass.Contains(organ);
                blocks.Add(block);
                block.SetData(organ);
                block.recommonGO.SetActive(recommned.Contains(organ));
            }

            // The facility and organization templates are each looked up by a first ID, then a
            // second one if the first fails. All UI states are popped before the builder starts in
            // add mode.
            emptyButton.onClick.AddListener(() =>
            {
                box.ClosePanel();
                if (Module<MapModule>.Instance.FacilitySubModule.TryGetFacilityTemplate(4654477773509648603,
                        out var facilityTemplete) ||
                    Module<MapModule>.Instance.FacilitySubModule.TryGetFacilityTemplate(5435761760890945068,
                        out facilityTemplete))
                {
                    if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(5487948263915536465,
                            out var orgTemplete) ||
                        Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(4767122762925254172,
                            out orgTemplete))
                    {
                        UI_Main.Instance.PopAllStates();
                        GlobalToolsModule.organizationBuilder.StartBuild(AreaBuilder.ModifiMode.Add,
                            new OrganizationBuilder.OrganzationBuildConfig
                            {
                                templeteFacility = facilityTemplete,
                                templeteOrganization = orgTemplete as Organization
                            });
                    }
                }
            });
        }
    }
}
