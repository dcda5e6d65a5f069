/*
 * Fills a tooltip for one facility service. It shows the service name and capacity over
 * population, with capacity in green or red, and the recommendation groups are shown only when no
 * facility provides the service. In that case it lists recommended organizations or furniture and
 * sets a hint line. At most three names are listed, followed by an ellipsis line. The hint is one
 * of two localized texts, chosen by whether any checked item is unlocked. Recommendation lines are
 * appended to RecommendTxt rather than assigned, so they build on whatever the label already
 * holds.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix;
using Helpers2;

public class ServiceCountingTips : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI ServiceName, ServiceValue, RecommendTxt;
    public TextMeshProUGUI jumpTxt;
    public Transform FurnitureRoot;

    FacilityService service;

    public GameObject CurFacility;
    public TextMeshProUGUI CurFacilityServiceValue;
    public GameObject[] recommendGroup;
    public void SetData(FacilityService service,int CurCount, int PopulationValue, bool IsSufficient,bool HasProvider)
    {
        this.service = service;

        this.icon.sprite = service.icon;
        ServiceName.text = service.NameI18n.GetText()+FrameworkNs.Framework.I18nMgr.GetText("服务供应");
        

        // 当前有设施能提供
        CurFacility.SetActive(HasProvider);
        // CurCount is only displayed and affects nothing else here.
        CurFacilityServiceValue.text = $"{CurCount}";

        if (IsSufficient)
        {
            // Capacity is read live from the module, while population comes from the caller.
            ServiceValue.text = $"<color=#248C00>{FrameworkNs.Module<FacilityServiceModule>.Instance.runtimeData[service.Id].capacity}</color>/{PopulationValue}";


        }
        else
        {
            
            ServiceValue.text = $"<color=#CD1616>{FrameworkNs.Module<FacilityServiceModule>.Instance.runtimeData[service.Id].capacity}</color>/{PopulationValue}";

        }


        var _recommondedOrgIds = service.recommondedOrgIds;

        // For example, HasProvider false with two organization ids gives true, and HasProvider
        // true always gives false.
        var getOnlyFurinture=!HasProvider && ((_recommondedOrgIds != null && _recommondedOrgIds.Length>0 )  ||  service.recommondedFurniture != 0);



        foreach (var c in recommendGroup)
            c.SetActive(getOnlyFurinture);


        // Without recommendations the groups stay hidden, and RecommendTxt and jumpTxt keep their
        // previous text.
        if (!getOnlyFurinture) return;

        var allunlock = false;



        // Organization ids take precedence; the furniture branch runs only when this list is null
        // or empty.
        if (_recommondedOrgIds != null && _recommondedOrgIds.Length > 0)
        {
            RecommendTxt.text += ("<color=#A8661C>" + FrameworkNs.Framework.I18nMgr.GetText("建造/升级以下设施：") + "</color>");


            var _1 = 0;
            foreach (var item in _recommondedOrgIds)
            {
                // Unlock state is OR-ed in before the count test. Once four lines are listed, the
                // next id still counts toward allunlock before the loop breaks.
                allunlock |= FrameworkNs.Module<OrganizationModule>.Instance.IsUnlockOrganization(item);
                if (_1 == 4)
                {
                    break;
                }
                if (FrameworkNs.Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(item, out var v_or))
                {
                    // The counter advances only for ids that have a template. The first three add
                    // their names, the fourth adds an ellipsis line, and the loop stops at the
                    // next id. For example, six known ids give three names plus "……".
                    if (_1 < 3)
                        RecommendTxt.text += (Environment.NewLine + v_or.GetOrganizationTemplateName());
                    else
                        RecommendTxt.text += (Environment.NewLine + FrameworkNs.Framework.I18nMgr.GetText("……"));
                    _1++;
                }
            }
            RecommendTxt.text += Environment.NewLine +("<color=#A8661C>" + FrameworkNs.Framework.I18nMgr.GetText("或放置更多相关家具") + "</color>");

        }
        else if (service.recommondedFurniture != 0)
        {

            RecommendTxt.text += ("<color=#A8661C>" + FrameworkNs.Framework.I18nMgr.GetText("建造以下家具：") + "</color>");
   
                
            var _1 = 0;
            // The loop walks furnitureIds; recommondedFurniture only decides whether this branch
            // runs.
            foreach (var item in service.furnitureIds)
            { 
                // An item counts as unlocked only if its template exists and SchoolModule reports
                // that furniture unlocked.
                allunlock |= FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(item,out var furnitureTemplate)&& FrameworkNs.Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furnitureTemplate as Furniture);
                if (_1==4)
                {
                    break;
                }
                if (FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(item, out var v_or))
                {
                    if (_1< 3)
                        RecommendTxt.text += (Environment.NewLine + v_or.GetFurnitureName());
                    else
                        RecommendTxt.text += (Environment.NewLine + FrameworkNs.Framework.I18nMgr.GetText("……"));
                    _1++;
                }

            }





        }


        if (allunlock)
        {
            jumpTxt.text = $"{FrameworkNs.Framework.I18nMgr.GetText("打开相关的建造面板")}";

        }
        else
        {
            jumpTxt.text = $"{FrameworkNs.Framework.I18nMgr.GetText("未研究相关的设施和家具").ColorRichText(ColorPlatteUtil.GlobalTable.KeyColor_bad)}";

        }


    }


}
