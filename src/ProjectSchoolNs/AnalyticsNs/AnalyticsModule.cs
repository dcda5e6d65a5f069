/*
 * Gathers gameplay analytics, but only when DataAnalyticsManager reports that the player has
 * agreed. OnStart records the start time and then subscribes to rest, research, exam, investment,
 * panel open and close, organization build and land purchase events. Panel use and build counts
 * collect in dictionaries until the next rest, when they are sent as AnalyticsEvent calls and
 * cleared. OnStop unsubscribes, and if consent was given it also sends play duration and level
 * distribution.
 */
using Newtonsoft.Json;
using ProjectSchoolNs.AnalyticsNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.AnalyticsNs
{
    public class AnalyticsModule : FrameworkNs.Module<AnalyticsModule>
    {
        /// <summary>
        /// Per-panel totals for panel sessions that have closed, keyed by the same name used in
        /// uiOpenTimeDict.
        /// </summary>
        Dictionary<string, UIOpenInfo> uiOpenInfos = new Dictionary<string, UIOpenInfo>();
        /// <summary>
        /// Unscaled open time of each panel that is open now, keyed by panel name.
        /// </summary>
        Dictionary<string, float> uiOpenTimeDict = new Dictionary<string, float>();
        DateTime startTime;

        struct UIOpenInfo
        {
            public string Name;
            public int Count;
            public float TotalTime;
        }

        /// <summary>
        /// Organization facility Ids and purchased land indices are both counted here, in one
        /// shared key space.
        /// </summary>
        Dictionary<long, int> facilityBuildCount = new Dictionary<long, int>();


        protected override void OnStart()
        {
            base.OnStart();
            // The start time is set before the consent check, so OnStop can report duration only
            // when consent was given.
            startTime = DateTime.UtcNow;
            if (!FrameworkNs.Singleton<DataAnalyticsManager>.Instance.IsAgree)
                return;
            TimeModule.Instance.OnStartRest += OnStartRest;
            TechnologyModule.Instance.OnResearchCompleted += OnResearchCompleted;
            ExaminationModule.Instance.OnExamEnd += OnExamEnd;
            OtherForcesModule.Instance.onPlayerInvest += OnPlayerInvest;
            UIModule.Instance.OnOpenPanel+=OnOpenPanel;
            UIModule.Instance.OnClosePanel+=OnClosePanel;
            var org = OrganizationModule.Instance;
            org.OnBuildNewOrganization += OnBuildNewOrganization;
            MapModule.Instance.MaplandSubModule.OnBuyLand+=OnBuyLand;
        }

        protected override void OnStop()
        {
            // Drops the open times of panels still open, so their sessions are never counted.
            uiOpenTimeDict.Clear();
            UIModule.Instance.OnOpenPanel-=OnOpenPanel;
            UIModule.Instance.OnClosePanel-=OnClosePanel;
            TimeModule.Instance.OnStartRest -= OnStartRest;
            TechnologyModule.Instance.OnResearchCompleted -= OnResearchCompleted;
            ExaminationModule.Instance.OnExamEnd -= OnExamEnd;
            OtherForcesModule.Instance.onPlayerInvest -= OnPlayerInvest;
            var org = OrganizationModule.Instance;
            org.OnBuildNewOrganization -= OnBuildNewOrganization;
            MapModule.Instance.MaplandSubModule.OnBuyLand-=OnBuyLand;
            if (FrameworkNs.Singleton<DataAnalyticsManager>.Instance.IsAgree)
            {
                AnalyticsEvent.play_duration(startTime, DateTime.UtcNow);
                AnalyticsEvent.level_distribution();
            }
            base.OnStop();
        }

        void OnBuildNewOrganization(Organization obj)
        {
            if (obj == null || obj.MapFacility == null || obj.MapFacility.Facility == null)
                return;
            // A missing key leaves buildCount at 0, so the first build stores 1.
            facilityBuildCount.TryGetValue(obj.MapFacility.Facility.Id, out var buildCount);
            facilityBuildCount[obj.MapFacility.Facility.Id] = buildCount + 1;
        }

        void OnBuyLand(LandInstance obj)
        {
            if(obj==null)
                return;

            facilityBuildCount.TryGetValue(obj.index, out var buildCount);
            facilityBuildCount[obj.index] = buildCount + 1;
        }
        void OnOpenPanel(UIPanelBase obj)
        {
            if (obj == null)
                return;
            var name = obj.panelName;
            // Open and close use the same fallback to the GameObject name, so the keys match.
            if (string.IsNullOrEmpty(name))
                name = obj.name;

            // Reopening a panel that is already open overwrites its start time.
            uiOpenTimeDict[name] = Time.unscaledTime;
        }

        void OnClosePanel(UIPanelBase obj)
        {
            if (obj == null)
                return;
            var name = obj.panelName;
            if (string.IsNullOrEmpty(name))
                name = obj.name;
            // A close with no recorded open is ignored. Otherwise the entry is taken out, so each
            // open counts once.
            if (!uiOpenTimeDict.Remove(name, out var openTime))
                return;

            // The clamp keeps the duration from going negative. For example, open at 10 s and
            // close at 14.5 s gives 4.5.
            var duration = Mathf.Max(Time.unscaledTime - openTime, 0);
            // UIOpenInfo is a struct. A missing entry starts at Count 0 and TotalTime 0, and the
            // changed copy must be written back below.
            if (!uiOpenInfos.TryGetValue(name, out var info))
            {
                info.Name = name;
            }
            info.Count++;
            info.TotalTime += duration;
            uiOpenInfos[name] = info;
        }

        void OnStartRest(int day)
        {
            AnalyticsEvent.daily_situation();
            AnalyticsEvent.school_number();
            AnalyticsEvent.goods_sales();
            AnalyticsEvent.exam_pass();
            // Only sessions that have closed are sent. Panels that are still open carry over to a
            // later rest.
            SendUIDuration();
            SendFacilityBuildCount();
        }

        void SendFacilityBuildCount()
        {
            foreach (var (buildingId, t) in facilityBuildCount)
            {
                AnalyticsEvent.facility_build(buildingId, t);
            }
            facilityBuildCount.Clear();
        }

        void SendUIDuration()
        {
            foreach (var (_, info) in uiOpenInfos)
            {
                AnalyticsEvent.UI_use(info.Name, info.Count, info.TotalTime);
            }
            uiOpenInfos.Clear();
        }

        private void OnPlayerInvest(StudentSourceInstance arg1, CurrencyPacket arg2)
        {
            // The stake is scaled by 100 and truncated, so 0.255 is sent as 25.
            AnalyticsEvent.student_recruit(arg1.id, (int)(arg1.playerStake * 100f), arg2.Gold, arg2.MemoryContribution, arg2.IntelligenceContribution, arg2.PerceptivityContribution, arg2.CorporeityContribution);
        }

        private void OnResearchCompleted(IReadOnlyTechnologyItemInfo obj)
        {
            AnalyticsEvent.research_progress(obj.Id);
        }

        private void OnExamEnd()
        {
            AnalyticsEvent.exam_pass(ExaminationModule.Instance.SchoolExamResult);
        }
    }
}
