/*
 * Fills a detail panel for a facility build config: picture, name, description, price, management
 * stress, special entries, the courses its organization can hold, the outdoor marker, blueprint
 * info and sources. SetData builds all of this once per config and then calls CheckInteractvable,
 * which decides whether the build-condition warning shows and with what text. Update clears that
 * text and reruns the check every 20 frames. This keeps the warning in step with money, unlocks
 * and organization limits while the panel stays open.
 */
using System.Linq;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;

public class FacilityDetailTips : MonoBehaviour
{
    public Image         icon;

    public TextMeshProUGUI nameText;

    public TextMeshProUGUI descText;
    public TextMeshProUGUI moneyText;

    public TextMeshProUGUI managementStressText;
    public TextMeshProUGUI buildConditionText;
    public GameObject buildConditionGO;    
    
    [SerializeField]private GameObject   outdoorIcon;

    public Image         managementStressState;

    public GameObject       courseRoot;

    public Transform        courseContainer;

    public Transform entryRoot;

    public BlueprintInfoUI blueprintInfoUI;

    public Transform sourcesRoot;

    OrganizationBuilder.OrganzationBuildConfig          config;

    void Awake()
    {
        // The warning starts hidden until CheckInteractvable decides otherwise.
        buildConditionGO.gameObject.SetActive(false);
    }

    public void SetData(OrganizationBuilder.OrganzationBuildConfig confg)
    {
        config = confg;

        Facility facility =confg.templeteFacility;
        
        
        icon.sprite = confg.templeteFacility.Pic;
        if (nameText)
            nameText.text = confg.templeteFacility.GetFacilityName();
        if(descText)
            descText.text = confg.templeteFacility.GetFacilityDescription();

        if (moneyText)
        {
            // Facilities built from a blueprint show the full blueprint price, switched to the bad
            // colour when it exceeds the school's money. Other facilities show their buy price per
            // grid cell.
            if (facility.buildFromTemplete)
            {
                var blueprintPrice = Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(facility.Templete);
                moneyText.text = $"￥{blueprintPrice}";
                if (blueprintPrice>Module<SchoolModule>.Instance.money)
                {
                    moneyText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }
            else
             if(moneyText)moneyText.text = "￥" + confg.templeteFacility.GetBuyPrice.ToString() + " /" +Framework.I18nMgr.GetText("格");
        }

        // The stress shown is the organization template's total base stress.
        managementStressText.text = confg.templeteOrganization.totalBaseGiveStress.ToString();

        Helpers.DestroyAllChild(entryRoot);
        if (confg.templeteFacility && confg.templeteFacility.specialEntries != null)
        {
            foreach (var specialEntry in confg.templeteFacility.specialEntries)
            {
                ObjectTable.GetUIDataInstanceComponment<SpecialBuildableEntryBlock>("", UILayer.MiddleUI, entryRoot)
                    .SetData(specialEntry);
            }
        }

        Wonder courseModule = null;
       // Without an organization template no course module is found, and the course section is
       // hidden.
       if (confg.templeteOrganization)
       {
           confg.templeteOrganization.TryGetModule(out courseModule);
       }

        courseRoot.SetActive( courseModule!= null);

        
        // Old course blocks, inactive ones included, are destroyed before new ones are added, so
        // repeated calls do not duplicate them. A block is then added for each facility-placed
        // course unlocked by any course node.
        if(courseModule != null)
        {
            //删除self
            foreach (var item in courseContainer.GetComponentsInChildren<FurnitureServiceBlock>(true))
            {
                Helpers.DestroySelf(item.gameObject);
            }
           
            foreach (var keyValuePair in courseModule.config.courseNodes)
            {
                var technologyNode = keyValuePair;
                foreach (var idx in technologyNode.unlockContent.UnlockSubject)
                {
                    Module<LessonModule>.Instance.TryGetCourse(idx, out Course course);
                    if (course.placeType == CoursePlaceType.facility)
                    {
                        ObjectTable.GetUIDataInstanceComponment<FurnitureServiceBlock>("FacilityCourseBlock",
                            UILayer.MiddleUI, courseContainer).SetData(course);
                    }
                }
            }

        }    
        
        // The outdoor marker shows only for facilities of the outside room type.
        outdoorIcon.SetActive(confg.templeteFacility.roomType == roomType.outside);
        
        if (blueprintInfoUI)
            blueprintInfoUI.SetData(confg.blueprint);

        if (sourcesRoot != null)
        {
            Helpers.DestroyAllChild(sourcesRoot);
            if (confg.templeteOrganization != null && confg.templeteOrganization.sources !=null)
            {
                // Each call removes the earlier sources blocks and parents a new one.
                confg.templeteOrganization.sources.GetSourcesUIBlock().transform.SetParent(sourcesRoot);       
            }
        }

        CheckInteractvable();

    }

    private void Update()
    {
        // Runs on one frame in 20, for example frame 40 but not frame 41. The text is emptied
        // first, so a passing check leaves no stale message.
        if (Time.frameCount % 20 == 0)
        {
            buildConditionText.text = "";
            CheckInteractvable();
        }
    }

    /// <summary>
    /// Checks run in order and the first failure wins: no organization template, organization
    /// cannot be placed, then the organization count limit (checked only with a blueprint). After
    /// that, if no warning is showing and a blueprint exists, it checks organization unlock,
    /// furniture unlock and money. Each failure shows the warning, and the template and placement
    /// failures also turn the stress marker to the bad colour.
    /// </summary>
    void CheckInteractvable()
    {
        
        if (config.templeteOrganization == null)
        {
            // Returns without setting text, so the text is whatever Update or an earlier check
            // left there.
            buildConditionGO.gameObject.SetActive(true);
            managementStressState.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            return;
        }
        if (!Module<OrganizationModule>.Instance.TryGetCanPlacedOrganization(
                config.templeteOrganization, out Organization org))
        {
            buildConditionGO.gameObject.SetActive(true);
            managementStressState.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            buildConditionText.text = Framework.I18nMgr.GetText("管理能力不足,提升校长室管理能力或建造管理部门以解决该问题");
        }
        else if (config.blueprint != null && !Module<OrganizationModule>.Instance.CheckOrganizationMaxCount(config.templeteOrganization))
        {
            buildConditionGO.gameObject.SetActive(true);
            buildConditionText.text = Framework.I18nMgr.GetText("key该组织已达到数量上限","该类型组织已达到数量上限");
        }
        else
        {
            buildConditionGO.gameObject.SetActive(false); 
            // A fixed colour marks the stress as acceptable once the placement and count checks
            // pass.
            managementStressState.color = new Color(0.34f, 0.59f, 0.83f);
        }

        if (!buildConditionGO.activeSelf)
        {
            if (config.blueprint != null)
            {
                if (!Module<OrganizationModule>.Instance.UnlockOrganizationIds.Contains(config.blueprint.typeOrgID))
                {
                    buildConditionGO.gameObject.SetActive(true);
                    // These failures recolour the blueprint price text instead of the stress
                    // marker.
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor;
                    buildConditionText.text = Framework.I18nMgr.GetText("该设施未解锁");
                    return;
                }
                
                if (!config.blueprint.IsFurnitureUnlocked())
                {
                    buildConditionGO.gameObject.SetActive(true);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor;
                    buildConditionText.text = Framework.I18nMgr.GetText("该设施拥有未解锁的家具");
                    return;
                }
                
                if (Module<SchoolModule>.Instance.money < Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(config.blueprint))
                {
                    buildConditionGO.gameObject.SetActive(true);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    buildConditionText.text = Framework.I18nMgr.GetText("当前资金不足");
                    return;
                }


                buildConditionGO.gameObject.SetActive(false);
            }
        }
    }

}
