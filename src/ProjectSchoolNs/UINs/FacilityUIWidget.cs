/*
 * Shows one entry of the build menu, either a facility template or a saved blueprint, and decides
 * whether its button can be pressed. CheckInteractvable is the central check: it runs in Awake,
 * after data changes, twice inside each refresh and on a staggered interval in Update. This keeps
 * the lock, counter and money indicators in step with placement rules, build limits, unlock state
 * and current funds. The widget also supplies a guidance alias, a red-point node name, a hover
 * tips panel and a delete-blueprint confirmation through overrides of its base widget.
 */
using System.Linq;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class FacilityUIWidget : DataUIWidgetBase<OrganizationBuilder.OrganzationBuildConfig>
    {
        [SerializeField]
        private Image icon = null;
        [SerializeField]
        private Image pic = null;
        [SerializeField]
        private Image typeBG = null;
        [SerializeField]
        private TextMeshProUGUI facilityName = null;
        [SerializeField]
        private TextMeshProUGUI buildableCounter = null;
        [SerializeField]
        private GameObject counterGroup = null;
        [SerializeField]
        private Button button = null;
        [SerializeField]
        private TweenPlayer hightLightTween = null;
        [SerializeField]
        private GameObject outdoorIcon = null;
        [SerializeField]
        private GameObject lockGO = null;
        [SerializeField]
        private GameObject moneyGO = null;
        public BlueprintInfoUI blueprintInfoUI;
        public Button deleteBlueprintButton;
        public Image sourcesMark;

        void Awake()
        {
            if (button)
            {
                button.onClick.AddListener(SelectCell);
            }

            CheckInteractvable();

            if (deleteBlueprintButton)
            {
                deleteBlueprintButton.onClick.AddListener(OnClickDeleteBlueprint);
            }
        }

        /// <summary>
        /// Staggers the re-check across widgets. A widget at sibling index 35 gives 35 % 30 = 5, so
        /// it runs on frames 5, 35, 65 and so on. Each widget re-checks about once every 30 frames,
        /// and neighbours run on different frames.
        /// </summary>
        void Update()
        {
            // 避免帧同步
            if (Time.frameCount % 30 == this.transform.GetSiblingIndex() % 30)
            {
                CheckInteractvable();
            }
        }

        protected override void AfterChangeData(OrganizationBuilder.OrganzationBuildConfig newData)
        {
            base.AfterChangeData(newData);
            // Entries without an organization template skip both the re-check and the highlight
            // reset.
            if (newData.templeteOrganization == null)
            {
                return;
            }
            CheckInteractvable();
            // Rewinds and stops the highlight tween so a reused widget does not keep the highlight
            // from its previous data.
            hightLightTween.normalizedTime = 0;
            hightLightTween.enabled = false;
        }

        /// <summary>
        /// 查询可交互状态
        /// </summary>
        private void CheckInteractvable()
        {
            // With no organization template only the counter is hidden, and the button keeps its
            // current interactable state.
            if (GenericData.templeteOrganization == null)
            {
                counterGroup.SetActive(false);
                return;
            }

            button.interactable = true;
            // When the global flag "DisableManageScoreLock" is true, every later rule is bypassed:
            // the button is enabled, the picture shown at full colour and the counter hidden.
            if (Module<GlobalVariableModule>.Instance.SVC.GetValue("DisableManageScoreLock", defaultValue: false))
            {
                button.interactable = true;
                pic.color = Color.white;
                counterGroup.SetActive(false);
                return;
            }
            // An organization that cannot be placed disables the button and dims the picture to
            // 0.7 grey at alpha 0.1. It also raises onAnyCannotBuild on every check, including the
            // periodic ones from Update.
            if (!Module<OrganizationModule>.Instance.TryGetCanPlacedOrganization(GenericData.templeteOrganization, out _))
            {
                button.interactable = false;
                pic.color = new Color(0.7f, 0.7f, 0.7f, 0.1f);
                Module<OrganizationModule>.Instance.onAnyCannotBuild?.Invoke();
                if (blueprintInfoUI)
                {
                    lockGO.SetActive(true);
                }
                counterGroup.SetActive(false);
                return;
            }
            pic.color = Color.white;

            // A MaxBuildCount above zero means a limited build. For example, 2 built of 3 shows
            // "2/3" in the good colour with the button enabled, while 3 of 3 shows the bad colour
            // and disables it. Zero or less counts as unlimited, so the counter is hidden.
            int currentCount = Module<OrganizationModule>.Instance.GetBuildOrganizationCount(GenericData.templeteOrganization);
            int buildableCount = GenericData.templeteOrganization.MaxBuildCount;
            if (buildableCount > 0)
            {
                counterGroup.SetActive(true);
                bool buildable = (currentCount < buildableCount);
                buildableCounter.text = string.Format("{0}/{1}", currentCount, buildableCount);
                buildableCounter.color = buildable ?
                            ColorPlatteUtil.GlobalTable.KeyColor_good :
                            ColorPlatteUtil.GlobalTable.KeyColor_bad;

                button.interactable = buildable;
                if (blueprintInfoUI)
                {
                    lockGO.SetActive(!buildable);
                }
            }
            else
            {
                counterGroup.SetActive(false);
                button.interactable = true;
            }

            // Blueprint rules apply only if the entry is still pressable, and they are tested in
            // order: organization type unlocked, then furniture unlocked, then money against the
            // blueprint price. Locked cases show the lock and hide the money icon. Lack of funds
            // instead shows the money icon and a bad-coloured price, without the lock.
            if (button.interactable && GenericData.blueprint)
            {
                if (!Module<OrganizationModule>.Instance.UnlockOrganizationIds.Contains(GenericData.blueprint.typeOrgID))
                {
                    button.interactable = false;
                    lockGO.SetActive(true);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor;
                    moneyGO.SetActive(false);
                    return;
                }
                else if (!GenericData.blueprint.IsFurnitureUnlocked())
                {
                    button.interactable = false;
                    lockGO.SetActive(true);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor;
                    moneyGO.SetActive(false);
                    return;
                }
                else if (Module<SchoolModule>.Instance.money < Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(GenericData.blueprint))
                {
                    button.interactable = false;
                    lockGO.SetActive(false);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    moneyGO.SetActive(true);
                }
                else
                {
                    button.interactable = true;
                    lockGO.SetActive(false);
                    blueprintInfoUI.priceText.color = ColorPlatteUtil.GlobalTable.DialogueColor_moneyColor;
                    moneyGO.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Entries with an organization template register under an alias built from that template's
        /// Id. Other entries fall back to the base behaviour.
        /// </summary>
        protected override bool TryGetAlias(OrganizationBuilder.OrganzationBuildConfig data, out string alias, out GameObject go)
        {
            if (data.templeteOrganization == null)
            {
                return base.TryGetAlias(data, out alias, out go);
            }

            alias = string.Format("设施建造按钮{0}", data.templeteOrganization.Id);
            go = gameObject;
            return true;
        }

        protected override bool TryGetRedPoint(OrganizationBuilder.OrganzationBuildConfig data, out string nodeFullName)
        {
            if (data.templeteOrganization == null)
            {
                return base.TryGetRedPoint(data, out nodeFullName);
            }
            // President's office entries are filed under the General Affairs node, for example
            // "Build.Facility.总务部GeneralAffairsDepartment.{Id}". RoomTabPage gives the president's
            // office tab no red-point node of its own, which is why this mapping is needed.
            Zennerix.OrganizationSystem.OrganizationType containerOrgType = data.templeteOrganization.type;
            if (containerOrgType == Zennerix.OrganizationSystem.OrganizationType.校长室PresidentsOffice)
            {
                containerOrgType = Zennerix.OrganizationSystem.OrganizationType.总务部GeneralAffairsDepartment;
            }
            nodeFullName = string.Format("Build.Facility.{0}.{1}", containerOrgType, data.templeteOrganization.Id);
            return true;
        }

        protected override void RefreshUI(OrganizationBuilder.OrganzationBuildConfig data)
        {
            // Nothing is drawn without a facility template, including the interactable check.
            if (data.templeteFacility == null)
            {
                return;
            }
            if (sourcesMark != null)
            {
                // The source mark is shown, with the source's icon, only when the organization
                // template has sources.
                sourcesMark.gameObject.SetActive(data.templeteOrganization != null && data.templeteOrganization.sources != null);
                if (data.templeteOrganization != null && data.templeteOrganization.sources != null)
                {
                    sourcesMark.sprite = data.templeteOrganization.sources.GetIcon;
                }
            }
            CheckInteractvable();
            pic.sprite = data.templeteFacility.Pic;
            // A blueprint's own name takes precedence over the facility's name.
            facilityName.text = data.blueprint ? data.blueprint.name : data.templeteFacility.GetFacilityName();
            icon.sprite = data.templeteFacility.Icon;
            // Class organizations are tinted by their grade level, and other organizations by
            // department type. With no organization template the background keeps its current
            // colour.
            if (data.templeteOrganization is Class oClass)
            {
                typeBG.color = ColorPlatteUtil.GetGradeColor(oClass.gridLevel);
            }
            else if(data.templeteOrganization != null)
            {
                typeBG.color = ColorPlatteUtil.GetDepartmentTypeColor(data.templeteOrganization.type);
            }

            // The re-check below runs after this tint is set, and it sets the picture colour
            // whenever an organization template exists. So the grey for lackNecessaryBuilding only
            // remains when there is no organization template.
            pic.color = data.templeteFacility.lackNecessaryBuilding ? Color.gray : Color.white;
            CheckInteractvable();
            if (outdoorIcon)
            {
                outdoorIcon.SetActive(data.templeteFacility.roomType == Zennerix.Map.roomType.outside);
            }
            if (blueprintInfoUI)
            {
                blueprintInfoUI.SetData(data.blueprint);
            }
        }
        protected override bool Tipsable => true;

        /// <summary>
        /// Both the blueprint and the plain facility tips are fetched as FacilityDetailTips on the
        /// middle UI layer and receive the whole build config.
        /// </summary>
        protected override GameObject GetTipsData()
        {
            var tipsData = ObjectTable.GetUIDataInstanceComponment<FacilityDetailTips>(GenericData.blueprint ? "BlueprintDetailTips" : "FacilityDetailTips", UILayer.MiddleUI);
            tipsData.SetData(GenericData);
            return tipsData.gameObject;
        }

        /// <summary>
        /// 用于外部引导Tips高亮
        /// </summary>
        public void Highlight()
        {
            // Selecting the button in the EventSystem and restarting the tween from zero gives the
            // highlight a fresh forward play each call.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            hightLightTween.normalizedTime = 0;
            hightLightTween.SetForwardDirectionAndEnabled();
        }

        private void OnClickDeleteBlueprint()
        {
            // Deletion happens only in the confirm callback. It reads GenericData.blueprint when
            // confirmed, so it deletes whatever blueprint the widget holds at that moment.
            CommonMessageBox.NewBox(
                FrameworkNs.Framework.I18nMgr.GetText("key删除蓝图title", "删除蓝图"),
                FrameworkNs.Framework.I18nMgr.GetText("key删除蓝图message", "您确定要删除当前蓝图吗"),
                (Sprite)null, new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigPositive (()=>
                    {
                        Module<MapModule>.Instance.FacilitySubModule.DeleteBlueprint(GenericData.blueprint);
                    }),
                    CommonButton.NewCancelConfig()
                },
                false);
        }
    }
}
