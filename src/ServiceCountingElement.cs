/*
 * A list row showing one facility service's demand against its supply. RefreshUI stores the bound
 * layer, shows its icon and name, and resets the slider. Update then reads the service's
 * population and capacity from FacilityServiceModule every frame. It writes them as
 * "capacity/population", fills the slider and picks a localized status and color. GetTipsData
 * builds a ServiceCountingTips popup from the values Update last stored.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix;

public class ServiceCountingElement : DataUIWidgetBase<MapFieldLayer>, I_Tipsable
{
    public Image icon;
    public TextMeshProUGUI ServiceName;
    public TextMeshProUGUI StateTxt;
    public TextMeshProUGUI TotalTxt;
    public SampleSlider slider;
    
    MapFieldLayer layer;

    /// <summary>
    /// The bound layer cast to FacilityService; null when the layer is another MapFieldLayer type.
    /// </summary>
    FacilityService service
    {
        get
        {
            return layer as FacilityService;
            
        }
    }

    protected override void RefreshUI(MapFieldLayer data)
    {
        if (data == null) return;

        layer = data;

        icon.sprite = layer.icon;
        ServiceName.text = layer.NameI18n.GetText();

        gameObject.SetActive(true);
        if(service && slider)
		{
            slider.SetValue(0, false);
        }
	}

    int CurCount;
    int PopulationValue;
    bool IsSufficient;
    // Update is called once per frame
    void Update()
    {
        if (Data == null) return;
        // The lookup is keyed by service.Id, so Update expects the bound layer to be a
        // FacilityService present in runtimeData.
        var totalPopulation = FrameworkNs.Module<FacilityServiceModule>.Instance.runtimeData[service.Id].Population;
        PopulationValue = totalPopulation;
        var totalValue = FrameworkNs.Module<FacilityServiceModule>.Instance.runtimeData[service.Id].capacity;
        TotalTxt.text = string.Format("<size=20><color=#000000>{0}</color></size>/{1}", totalValue, totalPopulation);

        // The slider shows capacity against twice the population, so supply that exactly meets
        // demand fills it halfway. For example, capacity 30 and population 20 give 30/40 = 0.75.
        var totalValuemax = totalPopulation * 2;
        var s = (float)totalValue / totalValuemax;
        slider.value = s;
        IsSufficient = totalValue >= totalPopulation;
        // With zero population the float division above gives infinity or NaN. This branch
        // therefore overwrites the slider with 1 when there is any capacity and 0 otherwise, and
        // shows the no-demand status.
        if(totalValuemax==0)
        {
            slider.value = totalValue>0?1:0;
            StateTxt.text = FrameworkNs.Framework.I18nMgr.GetText("暂无需求");
            StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
            return;
        }
        if (IsSufficient)
        {
            StateTxt.text = FrameworkNs.Framework.I18nMgr.GetText("数量充足");
            StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;

        }
        else
        {
            StateTxt.text = FrameworkNs.Framework.I18nMgr.GetText("数量不足");
            StateTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;

        }


    }
    GameObject I_Tipsable.GetTipsData()
    {
        if (!service) return null;
        var tips = ObjectTable.GetUIDataInstanceComponment<ServiceCountingTips>(ObjectTable.UIDataSerialNumberTable.ServiceCounting_Tipes, UILayer.MiddleUI, transform);
        // Passes false for HasProvider, so the popup hides its current-facility row and may list
        // recommendations.
        tips.SetData(service, CurCount, PopulationValue, IsSufficient, false);
        return tips.gameObject;
    }



}
