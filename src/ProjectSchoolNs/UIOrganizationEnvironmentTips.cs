/*
 * Shows one environment factor of an organization's facility or of a building in a tips panel: a
 * localized title, a coloured status line, a level slider and a sorted list of the furniture that
 * changes that factor. CanShowTips tells callers whether a factor applies to an organization. One
 * of the two SetData overloads then fills the header from the matching source and calls Refresh.
 * Refresh builds the furniture list from whichever source is stored, preferring the organization,
 * and toggles a placeholder by whether the list root has any children. The rows come from a lazily
 * created container whose blocks are parented under root.
 */
using static CommonMiscTable;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class UIOrganizationEnvironmentTips : MonoBehaviour
    {
        /// <summary>
        /// Factors the panel can show. The same value picks the header text and slider in SetData
        /// and the per-furniture contribution in Refresh.
        /// </summary>
        public enum TipsType
        {
            Light,
            Temperatrue,
            NoiseCounter,
            CleanCoutner,
            Beautiful,
            Size,
            Furniture,
        }

        /// <summary>
        /// Factor last passed to SetData. Refresh reads it to choose which furniture property to
        /// list.
        /// </summary>
        private TipsType tipsType;
        /// <summary>
        /// Organization source. When set, it takes precedence over builidng in Refresh, and neither
        /// SetData overload clears the other field.
        /// </summary>
        private Organization data;
        /// <summary>
        /// Created on the first Refresh with CreateFurnitureScoreBlock as its factory, so rows
        /// exist only after a SetData call.
        /// </summary>
        private SimpleElementContainer<FurnitureScoreBlock> furnitureScoreBlocks;
        /// <summary>
        /// Parent of the furniture rows. Its child count decides whether the list or nullObject is
        /// shown.
        /// </summary>
        public Transform root;
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI titleText;
        public LevelSlider LevelSlider;
        /// <summary>
        /// Placeholder shown instead of the list when root has no children.
        /// </summary>
        public GameObject nullObject;
        /// <summary>
        /// Building source, used by Refresh only when data is not set.
        /// </summary>
        private Building builidng;
 
        /// <summary>
        /// Reports whether the given factor can be shown for an organization. A null organization,
        /// or one without a MapFacility, always gives false.
        /// </summary>
        public static bool CanShowTips(Organization organization, TipsType tipsType)
        {
            if (organization == null)
            {
                return false;
            }
     
            if (organization.MapFacility == null)
            {
                return false;
            }

            switch (tipsType)
            {
                // Light, Beautiful and Size need the facility's operating conditions to contain
                // the matching requirement, because SetData reads its slider data from that entry.
                // A null conditions instance also gives false here.
                case TipsType.Light:
                    return organization.MapFacility.OperatingConditionsInstance?.FirstT<BrightnessNeeded>() != null;
                // Temperature, noise, cleanliness and furniture need only the facility itself.
                case TipsType.Temperatrue:
                    return true;
                case TipsType.NoiseCounter:
                    return true;
                case TipsType.CleanCoutner:
                    return true;
                case TipsType.Beautiful:
                    return organization.MapFacility.OperatingConditionsInstance?.FirstT<BeautifulNeeded>() != null;
                case TipsType.Size:
                    return organization.MapFacility.OperatingConditionsInstance?.FirstT<MinAreaNeeded>() != null;
                case TipsType.Furniture:
                    return true;
            }
            // Reached only for a value outside the enum.
            return false;
        }

        /// <summary>
        /// Fills the header for an organization's facility and then rebuilds the furniture list.
        /// The organization must have a MapFacility, as CanShowTips checks, because each case reads
        /// it directly.
        /// </summary>
        public void SetData(Organization data,TipsType tipsType)
        {
            this.data = data;
            this.tipsType = tipsType;
            switch (tipsType)
            {
                case TipsType.Light:
                    this.titleText.text = Framework.I18nMgr.GetText("光照");
                    // Slider data, label and colour come from the facility's brightness
                    // requirement. The number in brackets is the facility brightness scaled by 100
                    // and truncated, so 0.756 shows as 75.
                    LevelSliderData<int> brightnessLevelSliderData = data?.MapFacility?.OperatingConditionsInstance?.FirstT<BrightnessNeeded>()?.GetLevelSliderData();
                    var brightnessConvert = data.MapFacility.Brightness;
                    this.statusText.text = brightnessLevelSliderData.CurrentItemData.Content + "(" + ((int)(brightnessConvert*100)).ToString() + ")";
                    this.statusText.color = brightnessLevelSliderData.CurrentItemData.ContentColor;
                    // Slider labels use the same 0–1 to 0–100 scaling as the status number.
                    brightnessLevelSliderData.SetConvertCounterFunc(v => ((int)(v * 100)).ToString("0"));
                    this.LevelSlider.RefreshByData(brightnessLevelSliderData);
                    break;
                case TipsType.Temperatrue:
                    this.titleText.text = Framework.I18nMgr.GetText("室内温度");
                    var temperatrueConfig = GlobalTable.TemperatrueConfig;
                    var currentTemperatrue = data.MapFacility.Temperature;
                    var currentTemperatrueConfig = data.MapFacility.Temperature.GetTemperatrueConfig();
                    // The colour is picked from the temperature config at the current value with
                    // bad, good, bad colours, so both ends of the range are marked bad.
                    var temperatrueConfigColor = temperatrueConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_bad }, currentTemperatrue);
                    // Temperature keeps one decimal, so 21.46 shows as 21.5℃, while the slider
                    // labels are truncated to whole degrees.
                    this.statusText.text = currentTemperatrueConfig.GetText() + "(" + $"{currentTemperatrue:0.0}℃" + ")";
                    this.statusText.color = temperatrueConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(temperatrueConfig, currentTemperatrue, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_bad }, v => ((int)(v)).ToString("0"));
                    break;
                case TipsType.NoiseCounter:
                     this.titleText.text = Framework.I18nMgr.GetText("噪音");
                    var noiseCounterConfig = GlobalTable.NoiseCounterConfig;
                    var currentNoiseCounter = data.MapFacility.Noisiness;
                    var currentNoiseCounterConfig = data.MapFacility.Noisiness.GetNoiseConfig();
                    // Noise colours run awesome, good, bad, so a low value is the best end;
                    // cleanliness runs the other way.
                    var noiseCounterConfigColor = noiseCounterConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_awesome, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_bad }, currentNoiseCounter);
                    // The noise value is scaled by 100 for display, and the slider labels round
                    // the same scaled value through "0".
                    this.statusText.text = currentNoiseCounterConfig.GetText() + "(" + ((currentNoiseCounter * 100).ToString()) + ")";
                    this.statusText.color = noiseCounterConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(noiseCounterConfig, currentNoiseCounter, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_awesome, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_bad }, v => 
                    (v * 100).ToString("0"));
                    break;
                case TipsType.CleanCoutner:
                    this.titleText.text = Framework.I18nMgr.GetText("清洁");
                    var cleanCounterConfig = GlobalTable.CleanCounterConfig;
                    var currentCleanCounter = data.MapFacility.Cleanliness;
                    var currentCleanCounterConfig = data.MapFacility.Cleanliness.GetCleanConfig();
                    var cleanCounterConfigColor = cleanCounterConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_awesome }, currentCleanCounter);
                    // Cleanliness is scaled by 100 and rounded, so 0.834 shows as 83.
                    this.statusText.text = currentCleanCounterConfig.GetText() + "(" + ((currentCleanCounter * 100).ToString("0")) + ")";
                    this.statusText.color = cleanCounterConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(cleanCounterConfig, currentCleanCounter, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_awesome }, v => 
                    (v * 100).ToString("0"));
                    break;
                case TipsType.Beautiful:
                    this.titleText.text = Framework.I18nMgr.GetText("美观");
                    // Beauty reads its slider data from the matching operating-condition entry,
                    // which CanShowTips requires to exist.
                    LevelSliderData<int> beautifulLevelSliderData = data.MapFacility.OperatingConditionsInstance?.FirstT<BeautifulNeeded>().GetLevelSliderData();
                    var beautiful = data.MapFacility.Beautiful;

                    // The beauty value is truncated to an integer, so 12.9 shows as 12.
                    this.statusText.text = beautifulLevelSliderData.CurrentItemData.Content + "(" + ((int)(beautiful)).ToString() + ")";
                    this.statusText.color = beautifulLevelSliderData.CurrentItemData.ContentColor;
                    beautifulLevelSliderData.SetConvertCounterFunc(v => v.ToString("0"));
                    this.LevelSlider.RefreshByData(beautifulLevelSliderData);

                    break;
                case TipsType.Size:
                    this.titleText.text = Framework.I18nMgr.GetText("尺寸");
                    
                    LevelSliderData<int> sizeLevelSliderData = data.MapFacility.OperatingConditionsInstance?.FirstT<MinAreaNeeded>().GetLevelSliderData();
                    // Size is the number of entries in the room's Occupy collection, shown
                    // unscaled.
                    var size = data.MapFacility.Room.Occupy.Count;

                    this.statusText.text = sizeLevelSliderData.CurrentItemData.Content + "(" + size.ToString() + ")";
                    this.statusText.color = sizeLevelSliderData.CurrentItemData.ContentColor;
                    sizeLevelSliderData.SetConvertCounterFunc(v => v.ToString("0"));
                    this.LevelSlider.RefreshByData(sizeLevelSliderData);
                    break;
                case TipsType.Furniture:
                    // The furniture view has no single value, so the slider and status text are
                    // hidden and only the list from Refresh remains.
                    this.LevelSlider.gameObject.SetActive(false);
                    this.statusText.gameObject.SetActive(false);
                    this.titleText.text = Framework.I18nMgr.GetText("家具");
                    break;
            }

            // Refresh runs after the header so that the list reflects the factor just stored.
            this.Refresh();
        }

        /// <summary>
        /// Building counterpart: light and beauty come from global configs and the building's own
        /// values rather than from operating conditions. Size and Furniture have no case here, so
        /// for them only tipsType changes and Refresh fills the list, which stays empty for Size.
        /// </summary>
        public void SetData(Building data, TipsType tipsType)
        {
            this.builidng = data;
            this.tipsType = tipsType;
            switch (tipsType)
            {
                case TipsType.Light:
                    this.titleText.text = Framework.I18nMgr.GetText("光照");
                    var lightConfig = GlobalTable.LightConfig;
                    var brightness = (float)data.Brightness;
                    var currentLightConfig = brightness.GetLightConfig();
                    // The colour array has four entries, bad followed by good three times, so only
                    // the first entry is bad. Brightness is shown scaled by 100 and truncated.
                    var lightConfigColor = lightConfig.GetConfig<EnvironmentModuleElement,Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_good }, brightness);
                    this.statusText.text = currentLightConfig.GetText() + "(" + ((int)(brightness*100)).ToString() + ")";
                    this.statusText.color = lightConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(lightConfig, brightness, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_good }, v => (v*100).ToString("0"));
                    break;
                case TipsType.Temperatrue:
                     this.titleText.text = Framework.I18nMgr.GetText("室内温度");
                    var temperatrueConfig = GlobalTable.TemperatrueConfig;
                    var currentTemperatrue = data.Temperature;
                    var currentTemperatrueConfig = data.Temperature.GetTemperatrueConfig();
                    var temperatrueConfigColor = temperatrueConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_bad }, currentTemperatrue);
                    this.statusText.text = currentTemperatrueConfig.GetText() + "(" + (currentTemperatrue.ToString("0.0")) + "℃)";
                    this.statusText.color = temperatrueConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(temperatrueConfig, currentTemperatrue, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_bad }, v => ((int)(v)).ToString("0"));
                    break;
                case TipsType.NoiseCounter:
                    this.titleText.text = Framework.I18nMgr.GetText("噪音");
                    var noiseCounterConfig = GlobalTable.NoiseCounterConfig;
                    var currentNoiseCounter = data.Noisiness;
                    var currentNoiseCounterConfig = data.Noisiness.GetNoiseConfig();
                    // Building noise uses good, normal, bad instead of the awesome, good, bad set
                    // used for organizations.
                    var noiseCounterConfigColor = noiseCounterConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_normal, ColorPlatteUtil.GlobalTable.KeyColor_bad }, currentNoiseCounter);
                    this.statusText.text = currentNoiseCounterConfig.GetText() + "(" + ((currentNoiseCounter * 100).ToString()) + ")";
                    this.statusText.color = noiseCounterConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(noiseCounterConfig, currentNoiseCounter, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_normal, ColorPlatteUtil.GlobalTable.KeyColorImage_bad }, v =>
                    (v*100).ToString("0"));
                    break;
                case TipsType.CleanCoutner:
                   this.titleText.text = Framework.I18nMgr.GetText("清洁");
                    var cleanCounterConfig = GlobalTable.CleanCounterConfig;
                    var currentCleanCounter = data.Cleanliness;
                    var currentCleanCounterConfig = data.Cleanliness.GetCleanConfig();
                    var cleanCounterConfigColor = cleanCounterConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_awesome }, currentCleanCounter);
                    this.statusText.text = currentCleanCounterConfig.GetText() + "(" + ((currentCleanCounter * 100).ToString("0")) + ")";
                    this.statusText.color = cleanCounterConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(cleanCounterConfig, currentCleanCounter, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_awesome }, v =>
                    (v * 100).ToString("0"));
                    break;
                case TipsType.Beautiful:
                    this.titleText.text = Framework.I18nMgr.GetText("美观");
                    var beautifulConfig = GlobalTable.BeautifulConfig;
                    var beautiful = data.Beautiful;
                    var currentBeautifulConfig = data.Beautiful.GetBeautifulConfig();
                    var beautifulConfigColor = beautifulConfig.GetConfig<EnvironmentModuleElement, Color>(t => t.value, new Color[] { ColorPlatteUtil.GlobalTable.KeyColor_bad, ColorPlatteUtil.GlobalTable.KeyColor_good, ColorPlatteUtil.GlobalTable.KeyColor_awesome }, beautiful);
                    // Beauty is shown as a rounded whole number, and the slider labels use the
                    // same format.
                    this.statusText.text = currentBeautifulConfig.GetText() + "(" + (beautiful.ToString("0")) + ")";
                    this.statusText.color = beautifulConfigColor;
                    this.LevelSlider.SetEnvironmentModuleElements(beautifulConfig, beautiful, false, new Color[] { ColorPlatteUtil.GlobalTable.KeyColorImage_bad, ColorPlatteUtil.GlobalTable.KeyColorImage_good, ColorPlatteUtil.GlobalTable.KeyColorImage_awesome }, v =>
                    v.ToString("0"));
                    break;
            }

            this.Refresh();
        }

        /// <summary>
        /// Rebuilds the furniture list for the stored factor. It uses the organization's facility
        /// room if there is one, otherwise the building's PadInsideArea.
        /// </summary>
        private void Refresh()
        {
            if (this.furnitureScoreBlocks == null)
            {
                this.furnitureScoreBlocks = new SimpleElementContainer<FurnitureScoreBlock>(this.CreateFurnitureScoreBlock);
            }
            // The scope is opened before the null check, so it is still entered and disposed on
            // the early return.
            using (var scope = this.furnitureScoreBlocks.InitVisibleElementByScope())
            {
                if (this.data == null && this.builidng == null)
                {
                    return;
                }
                
                Room room = default;
                // This uses the implicit bool conversion of data. When data is set, its room is
                // used even if a building was stored later.
                if (this.data)
                {
                    room = this.data.MapFacility.Room;
                }
                else
                {
                    room = this.builidng.PadInsideArea;
                }
                // Pooled list of (name, value) pairs that lives only inside this using block.
                using (var rscope = CollectionPool.GetCollectionScope<System.Collections.Generic.List<(string name ,float value)>>())
                {
                    foreach (FurnitureInstance item in room.FurnitureInstances)
                    {
                        // The Size factor adds no furniture, so its list stays empty.
                        if (this.tipsType != TipsType.Size)
                        {
                            if (this.tipsType == TipsType.CleanCoutner)
                            {
                                // Under cleanliness, only furniture of type 23 or 3 is listed,
                                // each with a value of 0. Every other piece gets 0 below and is
                                // dropped by the non-zero check.
                                if (item.PlaceableBase.FurnitureType.FurnitureTypeID == 23 || item.PlaceableBase.FurnitureType.FurnitureTypeID == 3)
                                {
                                    rscope.Collection.Add((item.PlaceableBase.GetFurnitureName(), 0));
                                    continue;
                                }
                            }
                          // Per-factor contribution. Light is scaled by 100 and truncated, so
                          // 0.155 gives 15. Noise is scaled by 100. Beauty and furniture level
                          // points are used as they are.
                          float  changeData= this.tipsType switch
                            {
                                TipsType.Light => (int)(item.PlaceableBase.AugmentBright * 100),
                                TipsType.Temperatrue => item.PlaceableBase.augmenttTmperature * 1,
                                TipsType.NoiseCounter => item.PlaceableBase.augmentnoise * 100,
                                TipsType.CleanCoutner => 0,
                                TipsType.Beautiful => item.PlaceableBase.organizationProperty.Beautiful,
                                TipsType.Furniture => item.PlaceableBase.organizationProperty.LevelPoints,
                                _ => 0,
                            };
                           
                            // Mathf.Approximately also drops values that are merely very close to
                            // zero, so tiny float contributions create no rows.
                            if (changeData != 0 && !Mathf.Approximately(changeData,0))
                            {
                                // Temperature furniture is listed when its contribution is
                                // non-zero, but the row value is then set to 0.
                                if (this.tipsType == TipsType.Temperatrue)
                                {
                                    changeData = 0;
                                }
                               var name=item.PlaceableBase.GetFurnitureName();

                                rscope.Collection.Add((name,changeData));
                               
                            }
                        }
                    }
                    if (rscope.HasBeenUsed)
                    {
                        // Sorted by value in descending order, so contributions 5, -3 and 12
                        // appear as 12, 5, -3.
                        rscope.Collection.Sort((t1, t2) => System.Collections.Generic.Comparer<float>.Default.Compare(t2.value, t1.value));
                        for (int i = 0; i < rscope.Collection.Count; i++)
                        {
                            var dta = rscope.Collection[i];
                            // One row is taken from the container for each entry and filled with
                            // its name and value.
                            scope.TakeOne(true).SetData(dta.name, dta.value);
                        }
                    }
                    // Placeholder and list visibility depend on root's child count, not on the
                    // number of entries just added.
                    this.nullObject.SetActive(this.root.transform.childCount==0);
                    this.root.gameObject.SetActive(this.root.transform.childCount!=0);
                }
            }
        }

        /// <summary>
        /// Factory for the container. It loads a FurnitureScoreBlock instance on the MiddleUI layer
        /// and parents it under root with worldPositionStays false, so it keeps its local layout.
        /// </summary>
        private FurnitureScoreBlock CreateFurnitureScoreBlock()
        {
            FurnitureScoreBlock element = Zennerix.ObjectTable.GetUIDataInstanceComponment<FurnitureScoreBlock>("FurnitureScoreBlock", UILayer.MiddleUI);
            element.transform.SetParent(this.root,false);
            return element;
        }
    }
}
