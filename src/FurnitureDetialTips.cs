/*
 * Fills a furniture tooltip panel from a furniture config. It shows basic text and price, the
 * level with its colour, service and seat blocks, sources, a row of stat elements, special
 * entries, the outdoor marker, and training effects of clubs whose courts use this furniture. Stat
 * elements are clones of a hidden template prefab, handed out by a lazily created container inside
 * a using scope. Special entries and club effects are rebuilt by first destroying the children of
 * their roots.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FurnitureDetialTips : UIPanelBase
{
    public Image                                 icon;
    public TextMeshProUGUI                       nameText;
    public TextMeshProUGUI                       descText;
    public TextMeshProUGUI                       moneyText;
    public Image                                 LevelBG;
    public TMP_Text                              Leveltxt;
    [SerializeField] private GameObject          outdoorIcon;
    [SerializeField] private FurnitureServiceBlock serviceBlock;
    [SerializeField] private FurnitureSeatBlock    seatBlock;
    
    [SerializeField] private SimpleContentUI elementPrefab;
    private                  SimpleElementContainer<SimpleContentUI> elementContainer;

    public Transform sourcesRoot;

    public Transform entryRoot;
    public Transform ClubEffectRoot;
    public void SetData(Furniture confg)
    {
        icon.sprite           = confg.icon;
        nameText.text         = confg.GetFurnitureName();
        descText.text         = confg.GetComments();
        moneyText.text        = "￥" + confg.GetBuyPrice;
        // The level text and the background colour both come from the furniture's level.
        Leveltxt.text = Framework.I18nMgr.GetFormartText("等级：样式2", "{0}<size=18>级</size>", confg.Level);
        LevelBG.color = ColorPlatteUtil.GetFurnitureLevelColor(confg.Level);

        serviceBlock.SetData(confg);
        if (seatBlock)
        {
            // The seat block gets the organization being edited only while the organization-mode
            // panel is editing; otherwise it gets null.
            seatBlock.SetData(confg, UI_BuildMode_OrganizationModePanel.instance.isEditing ? UI_BuildMode_OrganizationModePanel.instance.curOrganization : null);
        }

        // The template stays hidden, and clones made by CreateElement are shown one by one as they
        // are filled.
        elementPrefab.gameObject.SetActive(false);
        if (elementContainer == null)
        {
            elementContainer = new SimpleElementContainer<SimpleContentUI>(CreateElement);
        }

        Helpers.DestroyAllChild(sourcesRoot);
        if (confg.sources != null)
        {
            // Each call clears sourcesRoot and parents the current sources block under it.
            confg.sources.GetSourcesUIBlock().transform.SetParent(sourcesRoot);
        }

        using(var scope = elementContainer.InitVisibleElementByScope())
        {
            foreach (var portion in confg.organizationProperty)
            {
                // Zero values and types without a sprite get no element. Values are cast to int,
                // which truncates: 2.7 shows +2, -1.5 shows -1 with the minus coming from the
                // number itself, and 0.4 shows +0.
                if (Mathf.Approximately(portion.Value, 0)) continue;
                if (!Singleton<GameAssetManager>.Instance.OrganizationPorpertyTypeSpriteDict.TryGetValue(
                        portion.Type, out Sprite sprite))
                    continue;
            
                SimpleContentUI element = scope.TakeOne();
                element.SetData($"{(portion.Value > 0 ? "+" : "")}{(int)portion.Value}",
                    sprite);
                element.gameObject.SetActive(true);
            }


            if (confg.AugmentBright > 0)
            {
                SimpleContentUI element = scope.TakeOne();
                // Brightness is scaled by 100, so 0.25 shows +25.
                element.SetData($"+{(int)(confg.AugmentBright * 100)}",
                    SpriteTable.GetSprite("I_Common_icon_EnviroLight_00"));
                element.gameObject.SetActive(true);
            }

            
            // Auto temperature wins over any fixed temperature. Otherwise a non-zero value shows
            // with its sign, for example 3.6 as +3℃ and -2 as -2℃.
            if (confg.isAutoTemperature)
            {
                SimpleContentUI element = scope.TakeOne();
                element.SetData($"{Framework.I18nMgr.GetText("自动") ?? ""}",
                    SpriteTable.GetSprite("I_Common_icon_EnviroTemperature_00"));
                element.gameObject.SetActive(true);
            }
            else if(confg.augmenttTmperature!=0)
            {
                SimpleContentUI element = scope.TakeOne();
                if (confg.augmenttTmperature>0)
                {
                    element.SetData($"+{((int)confg.augmenttTmperature)}"+"<size=14>℃</size>",
                        SpriteTable.GetSprite("I_Common_icon_EnviroTemperature_00"));
                }else
                {
                    element.SetData($"{((int)confg.augmenttTmperature)}"+"<size=14>℃</size>",
                        SpriteTable.GetSprite("I_Common_icon_EnviroTemperature_00"));    
                }
                element.gameObject.SetActive(true);
            }
        
        
            Helpers.DestroyAllChild(entryRoot);
            if (confg.specialEntries!=null)
            {
                foreach (var specialEntry in confg.specialEntries)
                {
                    ObjectTable.GetUIDataInstanceComponment<SpecialBuildableEntryBlock>("", UILayer.MiddleUI, entryRoot).SetData(specialEntry);
                }
            }
        
            outdoorIcon.SetActive(confg.GetExteriorType() == FurnitureExteriorType.Exterior);

            Helpers.DestroyAllChild(ClubEffectRoot);
            // Only furniture used by some club court gets effect blocks, and each court config
            // also needs its club to exist.
            if (Module<ClubModule>.Instance.TryGetClubCourtConfigsByFurnitureTemplate(confg.Id,
                    out var configs))
            {
                foreach (var config in configs)
                {
                    if (Module<ClubModule>.Instance.TryGetClub(config.ClubId, out var club))
                    {
                        // Clubs whose organization template is not an Organization are skipped.
                        var org = Module<OrganizationModule>.Instance.GetOrganizationTemplete(club.ClubConfig.OrgTemplateId) as Organization;
                        if (org == null) continue;
                        var name = org.GetOrganizationTemplateName();
                        var element = ObjectTable.GetUIDataInstanceComponment<SimpleContentUI>("FurniturEffectBlock",
                            UILayer.MiddleUI, ClubEffectRoot);
                        // Each effect block shows the organization template name and the training
                        // effect as a percent, left aligned, with the organization's icon.
                        element.SetData(Framework.I18nMgr.GetFormartText("{0} 训练效果 +{1}","{0} 训练效果 +{1}",
                            name, config.AbilityTrainEffect.Percent()));
                        element.Icon.sprite = org.GetIcon();
                        element.Text.horizontalAlignment = HorizontalAlignmentOptions.Left;
                        element.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    private SimpleContentUI CreateElement()
    {
        // Clones are parented beside the template so they share its layout.
        return Instantiate(elementPrefab, elementPrefab.transform.parent);
    }


}
