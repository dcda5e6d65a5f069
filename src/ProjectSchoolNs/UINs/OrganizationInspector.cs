/*
 * Inspector panel for an organization, also reached by selecting one of its furniture instances.
 * While enabled, it marks itself dirty on detail-changed events for the inspected facility. Update
 * then refreshes at most once per frame while the panel is shown. RefreshPage sets page visibility
 * from whether the facility exists and works and whether the organization is a wonder. It then
 * rebuilds each page's widgets from the organization's and facility's providers and chooses which
 * page to select.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public sealed class OrganizationInspector : ObjectInspectorBase<Organization>, IEventListener
    {
        public const int InfoPageIndex = 0;
        public const int CrewPageIndex = 1;
        public const int DataPageIndex = 2;
        public const int FurniturePageIndex = 3;

        [SerializeField] private Transform customModuleRoot;
        [SerializeField] private Transform customDataRoot;
        [SerializeField] private Transform manageModuleRoot;
        [SerializeField] private UI_AreaBuildToolPanel EditFacilityPanel;
        [SerializeField] private Sprite classDataIcon;
        [SerializeField] private Sprite commonDataIcon;
        [SerializeField] private GameObject organizationPropertyModule;
        [SerializeField] private GameObject brokenWidget;

        /// <summary>
        /// Instance id of the inspected facility, or 0 when there is none. Used to filter
        /// detail-changed events.
        /// </summary>
        private long facilityInstanceId;
        private bool dirty;
        /// <summary>
        /// Set when a new target should open on its first visible page; RefreshPage clears it when
        /// it selects that page.
        /// </summary>
        private bool selectFirst;

        private void OnEnable()
        {
            EventHelper.Register<MapLogicEvent, FacilityDetailChangedEA>(this,
                    MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
        }

        private void OnDisable()
        {
            EventHelper.Unregister<MapLogicEvent, FacilityDetailChangedEA>(this,
                    MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
        }

        private void OnFacilityDetailChanged(FacilityDetailChangedEA args)
        {
            if (facilityInstanceId != args.FailityInstanceId) return;
            dirty = true;
        }

        protected override void OnShow()
        {
            // Once isInit is set this returns at once, and OnSetTarget refreshes the page itself
            // instead.
            if (isInit) return;
            base.OnShow();
            RefreshPage();
        }

        protected override void OnInit()
        {
            base.OnInit();
            inspectorPages[InfoPageIndex].DynamicWidgetParent = customModuleRoot;
            inspectorPages[CrewPageIndex].DynamicWidgetParent = manageModuleRoot;
            inspectorPages[DataPageIndex].DynamicWidgetParent = customDataRoot;
        }

        protected override void OnSetTarget(object target)
        {
            if (target is FurnitureInstance fI)
            {
                var area = fI.Owner;
                // Furniture resolves to the organization of the facility owning its room. If the
                // room has no facility, data keeps its previous value.
                if (Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(area as Zennerix.Map.Room, out var facility))
                {
                    data = facility.Owner;
                    ObjectInspectorPanel.Instance.Instance2.SetData(target as I_Selecteable);
                }

                selectFirst = true;
            }
            else
            {
                data = target as Organization;
                // Selecting an organization directly resets the page only while the course panel
                // is not active.
                if (!UI_Main.Instance.CoursePanel.isActiveAndEnabled)
                    selectFirst = true;
            }

            if (!data) return;
            facilityInstanceId = data.MapFacility?.InstanceId ?? 0;

            var isBroken = data.isBroken;

            organizationPropertyModule.SetActive(!isBroken);
            brokenWidget.SetActive(isBroken);

            if (isInit) RefreshPage();
        }

        private void Update()
        {
            if (!isShow) return;
            if (!dirty) return;
            dirty = false;
            RefreshPage();
        }

        public void RefreshPage()
        {
            if (!data || data.isDestroy) return;
            var needFacility = data.MapFacility == null || data.MapFacility.HaveNecessaryProblem;
            var isWonder = data.isWonder;

            inspectorPages[InfoPageIndex].Visible = !needFacility;
            inspectorPages[CrewPageIndex].Visible = !needFacility && !isWonder && data.JobSlotDict.Count > 0;
            inspectorPages[DataPageIndex].Visible = !needFacility && !isWonder;
            // With a missing or failing facility, only the furniture page stays visible. A working
            // wonder shows only the info page.
            inspectorPages[FurniturePageIndex].Visible = needFacility || !isWonder;

            Refresh();

            if (data.MapFacility is { } f)
            {
                // Matches the exact JobSlotStaffNeeded type only. An unmet condition forces the
                // crew page and returns before selectFirst is read, so that flag stays set.
                var isJobSlotConditionFalse = f.OperatingConditionsInstance.Find(x => x.GetType() == typeof(JobSlotStaffNeeded));
                if (isJobSlotConditionFalse is { IsTrue: false })
                {
                    SelectPage(CrewPageIndex);
                    return;
                }
            }

            if (selectFirst)
            {
                selectFirst = false;
                SelectFirstVisiblePage();
                return;
            }

            KeepSelectOrSelectFirstVisiblePage();
        }

        private void Refresh()
        {
            using var l = CollectionPool.GetCollectionScope<List<IInspectorWidgetProvider>>(out var inspectorWidgetProviders);

            GetOrganizationInspectorWidgetProviders(inspectorWidgetProviders);
            RefreshWidget(data);

            var needFacility = data.MapFacility == null || data.MapFacility.HaveNecessaryProblem;

            for (var index = 0; index < inspectorPages.Length; index++)
            {
                var page = inspectorPages[index];
                page.SetData(data);
                // The handle is opened before the needFacility check. Pages then still get their
                // data and a fresh handle, but no providers. Each provider goes only to the page
                // whose Index matches.
                using var _ = page.NewHandle();
                if (needFacility) continue;
                foreach (var provider in inspectorWidgetProviders)
                {
                    if (provider.Page != page.Index) continue;
                    _.AddInspectorWidgetProvider(provider);
                }
            }

            inspectorPages[DataPageIndex].TabTitle.SetData(data is Class ? classDataIcon : commonDataIcon);
            EditFacilityPanel.SetMapFacility(data.MapFacility);
        }

        private void GetOrganizationInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            if (data == null || data.isDestroy) return;
            data.GetInspectorWidgetProviders(inspectorWidgetProviders);
            data.MapFacility?.GetInspectorWidgetProviders(inspectorWidgetProviders);
        }

        public void EnterBuildMode()
        {
            // Furniture page visibility is left as RefreshPage set it.
            inspectorPages[InfoPageIndex].Visible = false;
            inspectorPages[CrewPageIndex].Visible = false;
            inspectorPages[DataPageIndex].Visible = false;

            SelectPage(FurniturePageIndex);
        }

        public void EnterClassScheduleMode()
        {
            SelectPage(DataPageIndex);
        }

        public void ExitClassScheduleMode(Class c)
        {
            // Closes the panel only when this class is still the last target, the inspector is
            // shown and the data page is selected.
            if (ObjectInspectorPanel.Instance.lastTarget != c) return;
            if (!isShow) return;
            if (!IsSelectPage(DataPageIndex)) return;
            ObjectInspectorPanel.Instance.Close();
        }
    }
}
