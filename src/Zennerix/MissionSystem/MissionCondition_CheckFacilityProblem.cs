/*
 * Tracks clearing one facility problem type. It counts facilities, either all of them or those of
 * facilityType, whose problem dictionary contains ConditionType. CurrentValue is the total minus
 * that count, so progress rises as problems are solved. It rechecks on facility changes and on
 * problem-change events. OnTrace moves the map selection through facilities on repeated calls,
 * using the selectFacility index.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_CheckFacilityProblem : ConditionNode, IEventListener
    {
        public bool anyFacility;

        [SerializeField] private FacilityTypeSelectorV2 facilityType;

        public FacilityOpenConditionType ConditionType;

        /// <summary>
        /// Index of the facility OnTrace selects next. It persists between calls.
        /// </summary>
        private int selectFacility;

        protected override string OnGetMissionText()
        {
            string problem = TextTable.FacilityOpenConditionTypeText(ConditionType);
            if (anyFacility)
            {
                return Framework.I18nMgr.GetFormartText("解决所有设施的X问题", "解决所有设施的{0}", problem);
            }
            else
            {
                return Framework.I18nMgr.GetFormartText("解决所有X设施的X问题", "解决{0}的{1}", facilityType.FacilityTypeBlock.GetText(),
                    problem);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Two triggers: facility changes through a delegate, and problem changes through the
            // event system. OnEnd removes both, and OnReleaseNode unregisters the event again.
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged += CheckCondition;
            EventHelper.Register<MapLogicEvent, FacilityProblemChangedEA>(this, MapLogicEvent.OnFacilityProblemChanged,
                OnFacilityEventDispatch);
            CheckCondition();
        }

        private void OnFacilityEventDispatch(FacilityProblemChangedEA args)
        {
            CheckCondition();
        }


        protected override void OnEnd()
        {
            base.OnEnd();
            EventHelper.Unregister<MapLogicEvent, FacilityProblemChangedEA>(this, MapLogicEvent.OnFacilityProblemChanged,
                OnFacilityEventDispatch);
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged -= CheckCondition;
        }

        protected override void OnReleaseNode()
        {
            EventHelper.Unregister<MapLogicEvent, FacilityProblemChangedEA>(this, MapLogicEvent.OnFacilityProblemChanged,
                OnFacilityEventDispatch);
            base.OnReleaseNode();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            int currentValue = 0;
            if (anyFacility)
            {
                // Deconstructs each entry; only the facility value is used.
                foreach (var (_, mapFacility) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
                {
                    if (mapFacility.FacilityProblemDic.ContainsKey(ConditionType))
                    {
                        currentValue++;
                    }
                }

                // The target includes facilities without the problem. For example, 5 facilities
                // with 2 affected give TargetValue 5 and CurrentValue 3.
                TargetValue = Module<MapModule>.Instance.FacilitySubModule.MapFacilities.Count;
            }
            else
            {
                // The list comes from a pooled scope and is used only inside this using block, so
                // the count must be read here.
                using (var scope = CollectionPool.GetCollectionScope<List<MapFacility>>())
                {
                    var mapFacilitys = scope.Collection;
                    Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(facilityType, mapFacilitys, false);
                    foreach (var mapFacility in mapFacilitys)
                    {
                        if (mapFacility.FacilityProblemDic.ContainsKey(ConditionType))
                        {
                            currentValue++;
                        }
                    }

                    TargetValue = mapFacilitys.Count;
                }
            }

            // Facilities free of the problem. This is 0 of 0 when no facilities exist.
            CurrentValue = TargetValue - currentValue;
        }

        protected override void OnTrace()
        {
            using (var scope = CollectionPool.GetCollectionScope<List<MapFacility>>())
            {
                var mapFacilitys = scope.Collection;
                if (anyFacility)
                {
                    Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(facilityType, mapFacilitys, false);
                    if (mapFacilitys.Count > 0)
                    {
                        // Resets to 0 once the index reaches Count - 1 or beyond, which also
                        // covers a list that has shrunk since the last call.
                        if (selectFacility >= mapFacilitys.Count - 1)
                        {
                            selectFacility = 0;
                        }

                        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(mapFacilitys[selectFacility]);
                        selectFacility++;
                    }
                }
                else
                {
                    Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(facilityType, mapFacilitys, false);
                    // Keeps only facilities that still have the problem, so tracing skips ones
                    // that are already solved.
                    mapFacilitys.RemoveAll(tmp => !tmp.FacilityProblemDic.ContainsKey(ConditionType));
                    if (mapFacilitys.Count > 0)
                    {
                        if (selectFacility >= mapFacilitys.Count - 1)
                        {
                            selectFacility = 0;
                        }

                        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(mapFacilitys[selectFacility]);
                    }
                }
            }
        }
    }
}
