/*
 * Hosts the mission panel. A single instance creates mission, ending-goal and semester-stage
 * blocks under MissionRoot and tracks them in missionUIBlocks until DestroyMissionBlock removes
 * and destroys them. Each frame it shows nullObject only while no tracked block has a condition
 * row or an ending goal. Blocks and condition rows reach it through Instance to add update tips
 * and to be removed.
 */
using System.Collections.Generic;
using FrameworkNs.EventNs;
using Fenbemex;
using Zennerix;
using Zennerix.MissionSystem;
using Zennerix.SemesterSystem;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.EndingNS;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using TMPro;
using UnityExtensions.Tween;

namespace MissionSystem
{
    /// <summary>
    /// 展示阶段性的目标
    /// </summary>
    public class MissionWindow : UIPanelBase, IEventSender
    {
        private static MissionWindow instance;
        public MissionUpdateTips missionUpdateTips;
        public HashSet<MissionUIBlock> missionUIBlocks = new HashSet<MissionUIBlock>();

        public GameObject Counter;

        public TextMeshProUGUI CounterText;

        public GameObject nullObject;

        public static MissionWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    // Also searches inactive objects, so the panel is found even before its own
                    // Awake has run.
                    instance = FindObjectOfType<MissionWindow>(true);
                }

                return instance;
            }
        }

        private void Awake()
        {
            // Replaces any instance found earlier by the lazy lookup.
            instance = this;
            IsStartEmpty();
        }

        private void Update()
        {
            IsEmpty();
        }

        public MissionUIBlock CreateEndingStageBlock(EndingGoalRuntime endingGoal)
        {
            MissionUIBlock mUIBlock = ObjectTable.GetUIDataInstanceComponment<MissionUIBlock>("MissionUIBlockEnding", UILayer.MiddleUI, MissionRoot);
            mUIBlock.SetData(endingGoal);
            missionUIBlocks.Add(mUIBlock);
            return mUIBlock;
        }

        public MissionUIBlock CreateMissionBlock(MissionGrph mission)
        {
            MissionUIBlock mUIBlock = ObjectTable.GetUIDataInstanceComponment<MissionUIBlock>("MissionUIBlock", UILayer.MiddleUI, MissionRoot);
            mUIBlock.SetData(mission);
            missionUIBlocks.Add(mUIBlock);
            return mUIBlock;
        }

        public MissionUIBlock CreateStageUIBlock(SemesterStage stage)
        {
            var StageUIB = ObjectTable.GetUIDataInstanceComponment<StageUIBlock>("SemesterStageUIBlock", UILayer.MiddleUI, MissionRoot);

            StageUIB.SetData(stage);
            // StageUIBlock derives from MissionUIBlock, so stage blocks share the set and the
            // emptiness check.
            missionUIBlocks.Add(StageUIB);
            return StageUIB;
        }

        public void DestroyMissionBlock(MissionUIBlock missionUIBlock)
        {
            // The block is removed from the set before it is destroyed, so IsEmpty stops reading
            // it.
            missionUIBlocks.Remove(missionUIBlock);
            Destroy(missionUIBlock.gameObject);
            this.Dispatch(MissionUIBlockEvent.OnRemoveUIBlock);
        }

        public Transform MissionRoot; //全条件的父对象

        private void IsEmpty()
        {
            foreach (var _ in missionUIBlocks)
            {
                // An ending block counts as non-empty even without rows, because its task rows are
                // not entered in ConditionLinker.
                if (_.ConditionLinker.Count > 0 || _.endingGoal != null)
                {
                    nullObject.SetActive(false);
                    return;
                }
            }

            nullObject.SetActive(true);
        }

        private void IsStartEmpty()
        {
            foreach (MissionUIBlock missionUIBlock in missionUIBlocks)
            {
                if (missionUIBlock.ConditionLinker.Count > 0 || missionUIBlock.endingGoal != null)
                {
                    // Uses the same rule as IsEmpty, but opens or closes the mission section of
                    // the info window instead of toggling nullObject.
                    UI_Main.Instance.UIRightSSM.InfoWindow.OpenMission();
                    return;
                }
            }

            UI_Main.Instance.UIRightSSM.InfoWindow.CloseMission();
        }
    }
}
