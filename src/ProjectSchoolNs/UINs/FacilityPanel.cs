/*
 * Shows a table of facility cards, splitting wonders and ordinary facilities into separate prefabs
 * and containers by whether the organization id is in the wonder sub-module's dictionary. SetData
 * takes a getter instead of a list, calling it once for the snapshot the cards are built from and
 * again for the count in the title. The base table calls back GetTotalElementCount,
 * OnBuildGroupElement and OnDestoryElement. Selection changes are turned into a list of map
 * facilities for OnSelectMapFacilities.
 */
using FrameworkNs;
using Zennerix.CommonUI;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FacilityPanel : CommonTableBoxV2
    {
        [Header("FacilityPanel")]
        [SerializeField]
        private TextMeshProUGUI title;

        [Zennerix.UIPrefabAsset(typeof(FacilityCard))]
        public string classroomPrefab;

        [Zennerix.UIPrefabAsset(typeof(FacilityCard))]
        public string wonderPrefab;

        /// <summary>
        /// Receives the shared cache list, which is cleared and refilled on every selection change,
        /// so a listener that keeps it must copy it.
        /// </summary>
        [NonSerialized]
        public Action<List<MapFacility>> OnSelectMapFacilities;

        /// <summary>
        /// When set, the caller fills each new card itself, for example with an occupancy overload
        /// of FacilityCard.SetData, otherwise the card gets only the plain facility data.
        /// </summary>
        [NonSerialized]
        public Action<FacilityCard, MapFacility> OnSetData;

        /// <summary>
        /// Snapshot taken in SetData, and the index passed to OnBuildGroupElement points into this
        /// list.
        /// </summary>
        private List<MapFacility> mapFacilities = new List<MapFacility>();
        private List<MapFacility> cache = new List<MapFacility>();
        private string titleText;
        private Func<List<MapFacility>> getMapFacilities;

        private bool showCountinTitle;

        public GameObject classroomRoot;

        public GameObject wonderRoot;

        public Transform classroomContainer;

        public Transform wonderContainer;

        private void Awake()
        {
            onSelectElementChanged += OnSelectElementChanged;
        }

        private void OnSelectElementChanged(List<Zennerix.CommonUI.ICommonUIElement> obj)
        {
            // Elements that are not facility cards, or cards without a facility, are skipped, so
            // the list can be shorter than the selection.
            cache.Clear();
            for (int i = 0; i < obj.Count; i++)
            {
                FacilityCard facilityCard = obj[i] as FacilityCard;
                if ((object)facilityCard != null && facilityCard.MapFacility != null)
                {
                    cache.Add(facilityCard.MapFacility);
                }
            }
            OnSelectMapFacilities?.Invoke(cache);
        }

        public void SetData(Func<List<MapFacility>> getMapFacilities, string titleText)
        {
            // Stored before SetTitle, which calls it again for the title count.
            this.getMapFacilities = getMapFacilities;
            mapFacilities = getMapFacilities();
            this.titleText = titleText;
            SetTitle();
            // Registers the count, build and destroy callbacks with the base table, which builds
            // the cards from the snapshot above.
            SetData(GetTotalElementCount, OnBuildGroupElement, OnDestoryElement);
            showBroadcastWhenCanNotPut = true;
            onBuildDragElement = OnBuildDragElement;
            getDrageElementRoot = GetDrageElementRoot;
            // The wonder section is shown only when at least one facility in the snapshot is a
            // wonder.
            wonderRoot.SetActive(mapFacilities.Any((MapFacility f) => Module<MapModule>.Instance.wonderSubModule.orgDict.ContainsKey(f.organization.Id)));
        }

        private void OnDestoryElement(Zennerix.CommonUI.ICommonUIElement elemen)
        {
            Component component = elemen as Component;
            if ((object)component != null)
            {
                Helpers.DestroySelf(component.gameObject);
            }
        }

        private Zennerix.CommonUI.ICommonUIElement OnBuildGroupElement(int arg)
        {
            MapFacility mapFacility = mapFacilities[arg];
            // Uses the same wonder test as SetData to pick both the prefab and the parent
            // container, so wonder cards and other cards go to separate containers.
            bool isWonder = Module<MapModule>.Instance.wonderSubModule.orgDict.ContainsKey(mapFacility.organization.Id);
            string text = (isWonder ? wonderPrefab : classroomPrefab);
            Transform parent = (isWonder ? wonderContainer : classroomContainer);
            FacilityCard facilityCard = Zennerix.ObjectTable.GetUIDataInstanceComponment<FacilityCard>(text, UILayer.MiddleUI, parent);
            if (OnSetData != null)
            {
                OnSetData(facilityCard, mapFacility);
            }
            else
            {
                facilityCard.SetData(mapFacility);
            }
            return facilityCard;
        }

        private int GetTotalElementCount()
        {
            return mapFacilities.Count;
        }

        private void SetTitle()
        {
            if (!string.IsNullOrEmpty(titleText))
            {
                title.text = titleText;
                // The count suffix is added only when showCountinTitle is set. Example: 3
                // facilities and a base getMaxCount returning 5 give "Title(3/5)", and without
                // getMaxCount the title is "Title(3)".
                if (!showCountinTitle)
                {
                    return;
                }
                if (getMaxCount == null)
                {
                    title.text += $"({getMapFacilities().Count})";
                }
                else
                {
                    title.text += $"({getMapFacilities().Count}/{getMaxCount()})";
                }
            }
        }

        private Zennerix.CommonUI.ICommonUIElement OnBuildDragElement(Zennerix.CommonUI.ICommonUIElement arg)
        {
            object dataObject = arg.GetDataObject();
            // Only facility data gets a drag preview, built from the common card prefab, and any
            // other data returns null.
            if (dataObject is MapFacility)
            {
                FacilityCard facilityCard = Zennerix.ObjectTable.GetUIDataInstanceComponment<FacilityCard>("FacilityCard_Common", UILayer.MiddleUI);
                facilityCard.SetData((MapFacility)dataObject);
                return facilityCard;
            }
            return null;
        }

        private GameObject GetDrageElementRoot()
        {
            return Zennerix.ObjectTable.GetUIDataInstance("FacilityCardSmallDragRoot", UILayer.MiddleUI);
        }
    }
}
