/*
 * Counts event circles either as they start playing or as they end, chosen by start, and filters
 * them by circle type and circle id. Both handlers apply the same two-level filter. The type test
 * is skipped when anyEventCirclyType is set, and the id test is skipped when anyEventCirclyId is
 * set. Each accepted circle adds one.
 */
using System;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.EventCircleNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class EventCircleStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool start;
        
        [SerializeField] private bool anyEventCirclyType;

        [SerializeField] private EventCircleType eventCircleType;

        [SerializeField] private bool anyEventCirclyId;

        [SerializeField, EventCircleSelector]  private long eventCirclyId;

        protected override void OnSetup()
        {
            // Only one event is attached. start must hold the same value at OnShutdown, because
            // that value decides which event is detached there.
            if (start)
            {
                Module<EventCircleModule>.Instance.OnEventCirclePlay += OnEventCirclePlay;
            }
            else
            {
                Module<EventCircleModule>.Instance.OnEndEvent += OnEndEvent;
            }
        }

        protected override void OnShutdown()
        {
            if (start)
            {
                Module<EventCircleModule>.Instance.OnEventCirclePlay -= OnEventCirclePlay;
            }
            else
            {
                Module<EventCircleModule>.Instance.OnEndEvent -= OnEndEvent;
            }
        }

        private void OnEventCirclePlay(EventCircleInstanceV2 obj)
        {
            if (obj == null)
            {
                return;
            }
            
            
            // With anyEventCirclyType set, the type is not compared. The circle's Id must still
            // equal eventCirclyId unless anyEventCirclyId is also set.
            if (anyEventCirclyType)
            {
                if (anyEventCirclyId)
                {
                    AddOne();
                }
                else if(obj.Id == eventCirclyId)
                {
                    AddOne();
                }
                return;
            }

            
            // For example, with type filtering on and anyEventCirclyId on, every circle whose
            // eventCircleType equals eventCircleType adds one, whatever its Id.
            if (obj.eventCircleType == eventCircleType)
            {
                if (anyEventCirclyId)
                {
                    AddOne();
                }
                else if(obj.Id == eventCirclyId)
                {
                    AddOne();
                }
            }
            
        }
        
        
        /// <summary>
        /// Applies the same filter as OnEventCirclePlay to circles that end; the boolean argument
        /// is not read.
        /// </summary>
        private void OnEndEvent(EventCircleInstanceV2 obj,bool arg3)
        {
            if (obj == null)
            {
                return;
            }
            
            
            if (anyEventCirclyType)
            {
                if (anyEventCirclyId)
                {
                    AddOne();
                }
                else if(obj.Id == eventCirclyId)
                {
                    AddOne();
                }
                return;
            }

            
            if (obj.eventCircleType == eventCircleType)
            {
                if (anyEventCirclyId)
                {
                    AddOne();
                }
                else if(obj.Id == eventCirclyId)
                {
                    AddOne();
                }
            }
            
        }
        
        
    }
}
