/*
 * Floating title over a facility on the map that shows how much capacity the facility provides for
 * one service layer. The data object ties together the layer, the facility and an optional store;
 * setting data wires the two buttons and plays the open tween. Each frame the widget follows the
 * facility on screen, and about once a second it recounts the capacity. One button selects the
 * facility's owner, the other opens the organization builder on it; Destroy unhooks both before
 * destroying the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs;
using UnityEngine.Serialization;
using ProjectSchoolNs.WorldNs;
using UnityExtensions.Tween;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UINs;


namespace ProjectSchoolNs
{
    /// <summary>
    /// The store is optional; when null, only room furniture is counted.
    /// </summary>
    public class FacilityMapFieldEditTitleData
    {
        public MapFieldLayer service;
        public MapFacility facility;
        public Zennerix.OrganizationSystem.SchoolStoreModule store;
    }
    public class FacilityMapFieldEditTitle : DataUIWidgetBase<FacilityMapFieldEditTitleData>
    {
        public UnityEngine.UI.Image icon;
        public UnityEngine.UI.Image Fieldicon;
        public TMPro.TextMeshProUGUI count;
        public UnityEngine.UI.Button button;
        public UnityEngine.UI.Button facilitybutton;
        public TweenPlayer tween;

        float lastUpdateTime;
        public void Open()
        {
            tween.SetForwardDirection();
            tween.enabled = true;
        }

        protected override void OnSetData(FacilityMapFieldEditTitleData data)
        {
            base.OnSetData(data);
            facilitybutton.onClick.AddListener(SelectFacility);
            // The edit button is cleared before adding, so repeated SetData calls do not stack
            // EditFacility handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(EditFacility);
            Open();
        }
        private void SelectFacility()
        {
            if (GenericData.facility.Owner != null)
                MapModule.Instance.MapSelecterSubModule.SelectObject(GenericData.facility.Owner);
            HighlightUtility.CleanHeightLightFrame(this);
        }
        private void EditFacility()
        {

            if (GenericData.facility != null)
            {
                // The builder config is filled from the facility, its room, owner and template,
                // and building then starts in Add mode.
                OrganizationBuilder.OrganzationBuildConfig config = new OrganizationBuilder.OrganzationBuildConfig();
                config.curFacility = GenericData.facility;
                config.curRoom = GenericData.facility.Room;
                config.curOrganization = GenericData.facility.Owner;
                config.templeteFacility = GenericData.facility.Facility;
                GlobalToolsModule.organizationBuilder.StartBuild(AreaBuilder.ModifiMode.Add, config);
            }
        }
        void Update()
        {
            // Needs data set before the first Update; the anchor is the facility's bottom centre
            // raised by currentHeight grid units, mapped from grid to world to screen.
            transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(TiledMapTransfrom.GridPosToworldPos(GenericData.facility.GetFacilityBottomCenter() + Vector3.up * currentHeight));
            // Throttles recounting to once per second of real time, unaffected by time scale.
            if (Time.realtimeSinceStartup - lastUpdateTime > 1)
            {
                lastUpdateTime = Time.realtimeSinceStartup;
                RefreshUI();
            }
        }
        float currentHeight = 2;
        protected override void RefreshUI(FacilityMapFieldEditTitleData data)
        {
            if (data.service == null || data.facility == null)
                return;
            Fieldicon.sprite = GenericData.service.icon;
            icon.sprite = GenericData.facility.organization.GetIcon(false);
            count.text = GetServiceCount().ToString();
        }
        int GetServiceCount()
        {
            int sum = 0;
            foreach (var item in GenericData.facility.Room.FurnitureInstances)
            {
                // A furniture item counts if it serves this layer directly or adds capacity to
                // this service's id; two such desks with capacity 4 give 8.
                if (item.service == GenericData.service || GenericData.service.Id == item.furniture.addCapacityToService)
                {
                    sum += item.furniture.serviceCapacity;
                }
            }

            if (GenericData.store != null)//增加了缓存区
            {
                foreach (var item in GenericData.store.slots)
                {
                    var service = item.service;
                    // Only interactive slots holding this same service add their buffered
                    // capacity.
                    if (service && item.interactiveSlot && service == GenericData.service)
                    {
                        sum += item.bufferedServiceCapacity;
                    }
                }
            }
            return sum;
        }

        public void Close()
        {
            tween.SetBackDirection();
            tween.enabled = true;
        }
        public void Destroy()
        {
            facilitybutton.onClick.RemoveAllListeners();
            button.onClick.RemoveAllListeners();
            Helpers.DestroySelf(this.gameObject);
        }
    }
}
