/*
 * Shows how well one map field layer is supplied: an icon and name, a color legend for the map
 * tint, and, for facility services and furniture resource layers, a capacity-versus-demand slider
 * with a sufficiency status. One of three SetData overloads fills it: with a layer, with a
 * ServiceProviderWidget whose service is looked up, or with a Furniture resolved to a layer.
 * Update then polls that layer's runtime data, recolors the source legend, sums provider capacity
 * and rewrites the totals; clearing the layer field hides the block on the next frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
namespace ProjectSchoolNs.UINs
{
    public class ServiceCountingBlock : MonoBehaviour,I_Tipsable
    {
        [SerializeField] Image icon;
        [SerializeField] Image sufficientState;
        [SerializeField] Image insufficientState;
        [SerializeField] TextMeshProUGUI ServiceName;
        [SerializeField] TextMeshProUGUI StateTxt;
        [SerializeField] TextMeshProUGUI TotalTxt;
        [SerializeField] SampleSlider slider;
        [SerializeField] Image targetLine;
        [SerializeField] Button closeButton;
        [SerializeField] GameObject statusRoot;
        [SerializeField] GameObject sliderRoot;

        [SerializeField] Button button;

        [SerializeField]Button wikiBtn;
        [SerializeField] GameObject mapLegendRoot;
        [SerializeField] RectTransform mapLegendParent;
        ServiceProviderWidget provider;
        MapFieldLayer layer;
        /// <summary>
        /// Both views cast the single layer field and are null when it holds another type; the
        /// branches below test service before the furniture resource layer.
        /// </summary>
        FacilityService service => layer as FacilityService;
        FurnitureResourceLayer furnitureResourceLayer => layer as FurnitureResourceLayer;
        int CurCount = 0;
        int PopulationValue = 0;
        bool IsSufficient = false;
        bool HasProvider = false;
        MapFieldColorLegend sourceLegend;

        void Awake()
        {
            wikiBtn.onClick.AddListener(OnClickWiki);
            button.onClick.AddListener(OnClickBtn);
        }

        /// <summary>
        /// Points the player at the building panel of whichever runtime entry matches the layer; a
        /// plain layer or a missing runtime entry does nothing.
        /// </summary>
        void OnClickBtn() {
            //定位到设施服务面板
            if (service && Module<FacilityServiceModule>.Instance.runtimeData.TryGetValue(service.Id, out var data))
            {
                data.HighlightBuildingPanel();
            }
            else if (furnitureResourceLayer && Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.TryGetValue(furnitureResourceLayer.Id, out var runtime))
            {
                runtime.HighlightBuildingPanel();
            }
        }
        void OnClickWiki()
        {
            UI_Main.Instance.ShowWiki("服务", true);
        }
        //用于显示地图图层
        public void SetData(MapFieldLayer layer)
        {
            this.layer = layer;
            icon.sprite = layer.icon;
            string suffix = Framework.I18nMgr.GetText("服务供应");
            ServiceName.text = layer.NameI18n.GetText() + Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", suffix);
            gameObject.SetActive(true);

            // Listeners are cleared first because SetData can run again on the same block, and
            // each call would otherwise add another Hide handler.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Module<MapModule>.Instance.mapFieldModule.Hide);


            // Only service and furniture resource layers have runtime supply data, so plain layers
            // show just the legend, without status or slider.
            bool isService = service || furnitureResourceLayer;

            statusRoot.SetActive(isService);
            sliderRoot.SetActive(isService);
            mapLegendRoot.SetActive(true);
            // The legend is rebuilt from scratch on each call; sourceLegend keeps the provider
            // entry so Update can later switch its color and label between sufficient and
            // insufficient.
            mapLegendParent.DestroyAllChild();

            //小工具：右下角直接显示地图的染色图例
            if (service)
            {
                // With a source room name, the label carries the insufficient suffix when the
                // service's runtime data reports a shortage; otherwise a generic provider-color
                // label is used.
                if (service.SourceRoomName.Value != null)
                {
                    sourceLegend = AddMapColor(Module<FacilityServiceModule>.Instance.runtimeData[service.Id].CheckIsSufficient() ? service.SourceRoomName.GetText() : service.SourceRoomName.GetText() + Framework.I18nMgr.GetText("(不足)"), service.SourceRoomColor);
                }
                else
                {
                    sourceLegend = AddMapColor(Framework.I18nMgr.GetText("提供者颜色"), service.SourceRoomColor);
                }


                if (service.coverFacility)
                {
                    AddMapColor(Framework.I18nMgr.GetText("受益设施颜色"), service.CoveredRoomColor);
                    AddMapColor(Framework.I18nMgr.GetText("未受益设施颜色"), service.UncoveredRoomColor);
                }
            }
            else if (furnitureResourceLayer)
            {
                sourceLegend = AddMapColor(Framework.I18nMgr.GetText("提供者颜色"), layer.SourceRoomColor);
                AddMapColor(Framework.I18nMgr.GetText("消耗者颜色"), layer.mapFieldAreaColor);

            }
            else
            {
                sourceLegend = AddMapColor(Framework.I18nMgr.GetText("提供者颜色"), layer.SourceRoomColor);
                AddMapColor(Framework.I18nMgr.GetText("覆盖颜色"), layer.mapFieldAreaColor);
            }
            if (slider)
            {
                slider.SetValue(0);
            }


        }
        /// <summary>
        /// Spawns one legend row under mapLegendParent and returns it so a caller can keep a handle
        /// for later updates.
        /// </summary>
        MapFieldColorLegend AddMapColor(string name, Color color)
        {
            var legend = Zennerix.ObjectTable.GetUIDataInstanceComponment<MapFieldColorLegend>("", UILayer.MiddleUI, mapLegendParent);
            legend.nameTMP.text = name;
            legend.colorLegend.color = color;
            return legend;
        }
        //用于显示供给者析出
        public void SetData(ServiceProviderWidget provider)
        {
            // Provider mode disables the jump button; the stored provider switches Update to
            // summing this provider's room capacity instead of the global display checks.
            button.interactable = false;
            this.provider = provider;

            if (!Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(provider.service, out var service))
            {
                return;
            }
            if (service.showLayerInBuildFacility)
            {

                Module<MapModule>.Instance.mapFieldModule.Show(service);
            }
            //此处专门处理给providerWidget提供服务的情况

            SetData(service);
            List<InteractiveSlot> slots = new();
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllInteractiveSlotByTypeAndPosSimple(slots, service.slotTypeV2, default, 10000);

            // In provider mode the close button that SetData(layer) wired to hiding the map layer
            // is hidden.
            closeButton.gameObject.SetActive(false);

        }
        //用于显示家俱自己驱动的服务
        public void SetData(Furniture furniture)
        {
            //如果正在编辑家具 则不显示图层或者受益者（或者硬要显示 取消可能导致的双选图层显示）
            if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
            {
                return;
            }

            //知道图层了 直接用图层判定图例
            if (Module<FacilityServiceModule>.Instance.furnitureServiceDict.TryGetValue(furniture.Id, out FacilityService service))
            {
                // A service registered for this furniture takes priority; its fake service id is
                // only consulted when none is registered, and with neither match the block is left
                // untouched.
                SetData(service);
            }
            //暂时用假服务判定
            else if (Module<MapModule>.Instance.mapFieldModule.idDict.TryGetValue(furniture.fakeService, out MapFieldLayer layer))
            {
                SetData(layer);
            }
            else
            {
                return;
            }
            gameObject.SetActive(true);

        }

        public void Hide()
        {
            // Clearing layer keeps the block hidden, because Update deactivates the object on
            // every frame while layer is null.
            layer = null;
            gameObject.SetActive(false);
            
            
        }

        void Update()
        {
            if (!layer)
            {
                gameObject.SetActive(false);
                return;
            }
            bool isDisplayingTargetLayer = Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == layer;
            // The legend is visible only while the map is tinting with this block's own layer, so
            // switching to another layer hides it without destroying it.
            mapLegendRoot.SetActive(isDisplayingTargetLayer);

            // Frames whose count is a multiple of seven (7, 14, 21, ...) skip the rest of the
            // refresh; the other six frames out of seven recompute legend and totals.
            if (Time.frameCount % 7 == 0)
            {
                return;
            }
            if (service && sourceLegend)
            {
                sourceLegend.colorLegend.color = Module<FacilityServiceModule>.Instance.runtimeData[service.Id].CheckIsSufficient() ? service.SourceRoomColor : service.InsufficientColor;
                sourceLegend.nameTMP.text = Module<FacilityServiceModule>.Instance.runtimeData[service.Id].CheckIsSufficient() ? service.SourceRoomName.GetText() : service.SourceRoomName.GetText() + Framework.I18nMgr.GetText("(不足)");
            }
            if (provider != null)
            {
                HasProvider = true;
                //如果被编辑 就隐藏而不是杀了
                if (!UI_BuildMode_OrganizationModePanel.instance.isEditing)
                {
                    // When the organization editor is not editing, a provider block destroys its
                    // own game object; during editing it stays and keeps counting.
                    gameObject.DestroySelf();
                    


                }
                if (provider == null)
                {
                    return;
                }

                if (!provider.organization)
                {
                    return;
                }
                //统计供服务的数量
                CurCount = 0;
                // The null-conditional operators can yield null here, and the foreach is then
                // skipped.
                var furnitureList = provider.organization.MapFacility?.Room?.FurnitureInstances;
                if (furnitureList != null)
                foreach (var item in furnitureList)
                {
                    //只找供这个图层服务的提供者
                    if (item.service == layer || item.furniture.addCapacityToService == service.Id)
                    {
                        // Adds capacity from furniture in the provider's room that either serves
                        // this layer directly or adds capacity to this service id; two such items
                        // with capacity 3 and 5 give CurCount 8.
                        CurCount += item.furniture.serviceCapacity;
                    }
                }
            }
            else
            {
                //如果被编辑 就隐藏而不是杀了
                if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                {
                    gameObject.SetActive(false);
                    return;

                }
                // Without a provider the block follows the global map overlay and hides itself
                // when no layer is being displayed.
                if (!Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer)
                {
                    gameObject.SetActive(false);
                    return;
                }
                HasProvider = false;

            }


            MapFieldRuntimeData runtimeData = null;

            if (service)
            {
                runtimeData = Module<FacilityServiceModule>.Instance.runtimeData[service.Id];
            }
            else if (furnitureResourceLayer)
            {
                runtimeData = Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData[furnitureResourceLayer.Id];
            }




            // Plain layers have no runtime supply data, so the status section stops here.
            if (runtimeData == null)
            {
                return;
            }


            var population = runtimeData.Population;
            PopulationValue = population;
            var capacity = runtimeData.capacity;

            // Capacity is printed first in black, then demand; capacity 15 and population 10 read
            // 15/10.
            TotalTxt.text =
                string.Format("<size=20><color=#000000>{0}</color></size>/{1}", capacity, population);
            //将上限设置为2倍的数值
            var max = population;
            // For services the slider spans twice the demand, so meeting demand exactly fills half
            // of it; population 10 and capacity 15 give max 20 and a value of 0.75. Other layers
            // span just the demand.
            if (service)
            {
                max *= 2;
            }
            targetLine.gameObject.SetActive(service);

            var percent = (float)capacity / max;
            slider.value = percent;
            IsSufficient = population <= capacity;
            ;
            sufficientState.gameObject.SetActive(IsSufficient);
            insufficientState.gameObject.SetActive(!IsSufficient);

            // With zero demand the division above is a float division by zero, so the slider value
            // is overwritten: full when capacity is positive, empty otherwise, and the status
            // reads no demand.
            if (max == 0)
            {
                //由于提供者被删除而又刷新时 
                //设置为恒满
                slider.value = capacity > 0 ? 1 : 0;
                StateTxt.text = Framework.I18nMgr.GetText("暂无需求");
                StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                return;
            }


            if (IsSufficient)// 供给充分
            {
                StateTxt.text = Framework.I18nMgr.GetText("数量充足");
                StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
            else //供给不足
            {
                StateTxt.text = Framework.I18nMgr.GetText("数量不足");
                StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;

            }
        }

        GameObject I_Tipsable.GetTipsData()
        {
            // Tips exist only for facility services; they reuse CurCount, PopulationValue,
            // IsSufficient and HasProvider as left by the most recent full Update.
            if (!service)
            {
                return null;
            }
            var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<ServiceCountingTips>("", UILayer.MiddleUI, transform);
            tips.SetData(service, CurCount, PopulationValue, IsSufficient, HasProvider);
            return tips.gameObject;
        }
    }
}
