/*
 * Builds the formation view for a club court. For each team on the court it asks the team's
 * strategy runtime for its positions, then places one point widget per position. Each widget
 * carries a ClubStrategyPointInfo linking the team, slot index, job definition, world point and
 * current member. RefreshCharacterSlots relies on the container and clubWidget set in Init, so
 * Init has to run before SetCourt. A change of the court's strategy category triggers a rebuild. A
 * point widget reports a student swap back through OnSetNewStudent, which rewrites the team's slot
 * and asks the plan panel to refresh its substitutes.
 */
using FrameworkNs.UINs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.ClubNs;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    public class ClubFormationPlaner : MonoBehaviour
    {
        [NonSerialized]
        public List<ClubStrategyPointInfo> StrategyPointInfos = new List<ClubStrategyPointInfo>();
        [NonSerialized]
        public ClubCharacterPlanPanel planPanel;

        ClubWidget clubWidget;

        public SimpleElementContainer<ClubStrategyPointWidget> ballGamePoints;

        public IClubCourt CurCourt { get; private set; }

        Transform pointAnchor => CurCourt.PointAnchor;

        public void Init(ClubWidget clubWidget, ClubCharacterPlanPanel panel)
        {
            this.clubWidget = clubWidget;
            planPanel = panel;
            ClubStrategyPointWidget pointPrefab = Module<ClubModule>.Instance.config.ballGamePointPrefab;

            ballGamePoints = new SimpleElementContainer<ClubStrategyPointWidget>(pointPrefab, panel.pointRoot);
        }

        public void SetCourt(IClubCourt court)
        {
            // Detaches from the previous court first. The remove-then-add on the new court keeps
            // the handler attached only once, even when the same court is set again.
            if (CurCourt != null)
                CurCourt.OnStrategyCategoryRuntimeChange -= OnStrategyCategoryRuntimeChanged;
            CurCourt = court;
            court.OnStrategyCategoryRuntimeChange -= OnStrategyCategoryRuntimeChanged;
            court.OnStrategyCategoryRuntimeChange += OnStrategyCategoryRuntimeChanged;

			RefreshCharacterSlots();
        }

        void OnDisable()
        {
            if (CurCourt != null)
            {
				CurCourt.OnStrategyCategoryRuntimeChange -= OnStrategyCategoryRuntimeChanged;
			}
        }

        void OnStrategyCategoryRuntimeChanged(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            if (CurCourt == null)
                return;

            RefreshCharacterSlots();
        }

		public static List<ClubStrategyPointWidget> temppoints = new List<ClubStrategyPointWidget>();
		public void RefreshCharacterSlots()
        {
            // Cleared before the null check, so with no court the list ends empty and the existing
            // widgets are not touched, because the method returns before the container scope
            // opens.
            StrategyPointInfos.Clear();
            if (CurCourt == null)
                return;

            using (var initScope = ballGamePoints.InitVisibleElementByScope())
            {
                for (int i = 0; i < CurCourt.Teams.Length; i++)
                {
                    ClubTeam team = CurCourt.Teams[i];
                    team.ValidateMembers();

                    var strategyRuntime = team.StrategyCategoryRuntime.GetStrategyRuntime();
                    // A team without a strategy runtime contributes no points and no widgets.
                    if (strategyRuntime == null)
                        continue;
                    for (int j = 0; j < strategyRuntime.Positions.Length; j++)
                    {
                        StrategyPosition strategyPosition = strategyRuntime.Positions[j];
                        ClubStrategyPointInfo pointInfo = new ClubStrategyPointInfo();
                        // Every team after the first is flagged IsPeilian. The last argument
                        // passed to GetPositionPoint is true only for the second team (i == 1).
                        pointInfo.IsPeilian = i > 0;
                        StrategyPointInfos.Add(pointInfo);
                        pointInfo.ClubWidget = clubWidget;
                        pointInfo.Team = team;
                        pointInfo.StrategyPositionIndex = j;
                        pointInfo.Position = strategyPosition;
                        pointInfo.JobDefinition = clubWidget.ClubConfig.jobDefinitions[strategyPosition.jobIndex];
                        // The point is computed from position j, the court and the anchor's
                        // localToWorldMatrix.
                        pointInfo.Point = strategyRuntime.GetPositionPoint(j, CurCourt, pointAnchor.transform.localToWorldMatrix, i == 1);
                        pointInfo.OnSetNewStudent = OnSetNewStudent;

                        ClubStrategyPointWidget pointWidget = initScope.TakeOne(true);
                        pointWidget.SetData(pointInfo);

                        // team.students is indexed by strategy position, so a slot must exist for
                        // every position j. An empty slot leaves Member unset and skips RefreshUI.
                        var student = team.students[j]?.clubMember;
                        if (student != null)
                        {
                            pointInfo.Member = student;
                            pointWidget.RefreshUI();
                        }
						temppoints.Add(pointWidget);

					}
                }
            }
        }

        void OnSetNewStudent(ClubStrategyPointInfo ballGamePointInfo, Student oldStudent, Student newStudent)
        {
            if (ballGamePointInfo == null)
                return;

            // The slot is emptied first, so the new student, if any, is placed into a free slot
            // and a null newStudent leaves the position vacant.
            ballGamePointInfo.Team.students[ballGamePointInfo.StrategyPositionIndex] = null;
            if (oldStudent != null)
            {
                // The old student's strategy position is cleared and the team revalidated before
                // the new member is set.
                oldStudent.clubMember.ClearStrategyPos();
                ballGamePointInfo.Team.ValidateMembers();
            }
            if (newStudent != null)
            {
                ballGamePointInfo.Team.SetMember(newStudent.clubMember, ballGamePointInfo.StrategyPositionIndex);
            }

            planPanel.RefreshSubstitudes();
        }
    }
}
