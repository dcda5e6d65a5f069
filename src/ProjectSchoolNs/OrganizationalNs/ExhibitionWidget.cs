/*
 * An exhibition widget that mirrors the furniture in its organization's room. While active it
 * listens for furniture changes, rebuilds its list of exhibit furniture, adds up their exhibit
 * points, and then raises OnExhibitsChanged. Capacity comes from the serialized value until an
 * upgrade config is applied, which then takes over. OnStart and OnEnd must come in pairs so the
 * room subscription gets removed.
 */
using System;
using System.Collections.Generic;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 展览部件
    /// </summary>
    [Serializable]
    public class ExhibitionWidget : OrganizationWidget, IUpgradableWidget<ExhibitionUpgradeConfig>
    {
        [SerializeField]
        private int capacity;

        [SerializeField]
        private CategoryType type;

        private ExhibitionUpgradeConfig exhibitionUpgradeConfig;

        /// <summary>
        /// An applied upgrade config replaces the serialized capacity outright rather than adding
        /// to it.
        /// </summary>
        public int Capacity
        {
            get
            {
                if (exhibitionUpgradeConfig != null)
                {
                    return exhibitionUpgradeConfig.Capacity;
                }

                return capacity;
            }
        }

        public CategoryType Type => type;

        public int ExhibitsPoint { get; private set; }

        public event Action OnExhibitsChanged;

        private List<FurnitureInstance> furnitureInstances;

        /// <summary>
        /// Created lazily here, so callers always get a list and never null.
        /// </summary>
        public List<FurnitureInstance> FurnitureInstances
        {
            get
            {
                if (furnitureInstances == null)
                {
                    furnitureInstances = new List<FurnitureInstance>();
                }

                return furnitureInstances;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            organization.MapFacility.Room.OnFurnitureListChanged += OnFurnitureListChanged;
        }

        protected override void OnEnd()
        {
            organization.MapFacility.Room.OnFurnitureListChanged -= OnFurnitureListChanged;
            base.OnEnd();
        }

        /// <summary>
        /// Rebuilds from scratch on each change. Only furniture with a nonzero GameItemId is
        /// counted, and ExhibitsPoint is the sum of their points.
        /// </summary>
        void OnFurnitureListChanged()
        {
            int oldCount = FurnitureInstances.Count;

            ExhibitsPoint = 0;
            FurnitureInstances.Clear();
            foreach (var cur in organization.MapFacility.Room.FurnitureInstances)
            {
                if (cur.furniture.GameItemId != 0)
                {
                    ExhibitsPoint += cur.furniture.ExhibitsPoint;
                    FurnitureInstances.Add(cur);
                }
            }

            // Skips the event when the list was empty and still is, for example after a change
            // that added only zero-id furniture.
            if (oldCount == 0 && FurnitureInstances.Count <= 0)
            {
                return;
            }

            OnExhibitsChanged?.Invoke();
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                // Builds the inspector panel on demand and binds it to this widget.
                var resultWidget = Zennerix.ObjectTable.GetUIDataInstanceComponment<ExhibitionUIWidget>(string.Empty, UILayer.MiddleUI);
                resultWidget.SetData(this);
                return resultWidget.gameObject;
            }, 0));
        }

        public void SetUpgrade(ExhibitionUpgradeConfig upgradeConfig)
        {
            this.exhibitionUpgradeConfig = upgradeConfig;
            // Raised so listeners re-read Capacity, which now comes from the config.
            OnExhibitsChanged?.Invoke();
        }
    }

    [Serializable]
    public class ExhibitionUpgradeConfig : IUpgradeConfig
    {
        public int Capacity;
    }
}
