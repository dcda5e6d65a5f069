/*
 * Draws and drives the card for one Organization in the organization graph. SetData binds the
 * organization, picks the first ManagementWidget among its modules to feed the management slot
 * icons, and defers fold setup to the next frame. Update then polls every frame to refresh the
 * stress counters, their colors, the warning, the child count and the fold red point. Folding
 * writes Organization.Folded, hides the graph block's child root and can push the same state to
 * each child's NodeContainer through UI_OrganizationGraph.instance. OnEnable and OnDisable pair
 * the name and icon event subscriptions and the scene alias registration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.School.CertificateSystem;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.EventSystems;
using UnityExtensions.Tween;
using Sirenix.OdinInspector;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityEngine.Events;

namespace Zennerix.OrganizationSystem
{
    public class OrganizationNodeUIBase : NodeUIBase, IHighlightFrameTarget, IPointerEnterHandler, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Assigned by SetData. SetFoldState and Update return early while it is unset, using
        /// Unity's null check.
        /// </summary>
        [NonSerialized]
        public Organization organization;
        [SerializeField]
        public TextMeshProUGUI nameText;
        [SerializeField]
        public Button createFacility;
        [SerializeField]
        public Image icon;
        public Image typeBG;
        [SerializeField]
        public TweenPlayer tween;
        public TextMeshProUGUI BareStressCounter;
        public TextMeshProUGUI GiveStressCounter;
        public Image BareStressBG;
        public Image GiveStressBG;
        public Image ContentBG;
        public GameObject Warning;
        public GameObject parentStressCunter;
        public GameObject GiveStressCunter;

        /// <summary>
        /// One management slot's widgets. SetManagementCoreData enables exactly one of emptyMark,
        /// icon and lockMark: lockMark when the slot is locked, icon when it is unlocked and holds
        /// an item, emptyMark when it is unlocked and empty.
        /// </summary>
        [Serializable]
        public struct ManagementCoreElement
        {
            public Image icon;
            public Image emptyMark;
            public Image lockMark;
            public Image BG;
            public Button button;
            public TipsAgent agent;
        }
        [SerializeField]
        public TipsAgent tipsAgent;

        public RectTransform content;
        public GameObject ManagementCoreRoot;
        public TweenPlayer highlightTween;
        public Toggle foldToggle;
        public TextMeshProUGUI childCountText;
        public Image foldMark;
        public TweenPlayer showFoldTween;
        public GameObject foldRedPoint;
        /// <summary>
        /// Indexed by slot index. SetManagementCoreData reads one element for each slot of
        /// curWidget, so the array needs at least as many elements as the widget has slots.
        /// </summary>
        public ManagementCoreElement[] ManagementCoreSlotIcon;
        /// <summary>
        /// The first ManagementWidget found in organization.modules, or null when there is none.
        /// Its onItemChange event re-runs SetManagementCoreData.
        /// </summary>
        private ManagementWidget curWidget;
        private bool slotTipsBound;

        /// <summary>
        /// Reused buffer that Update fills through CalculateGiveStress each frame and that
        /// GetGiveStressCounterText reads.
        /// </summary>
        private ValueModifier giveStress = new ValueModifier(false);
        [NonSerialized]
        public Func<bool> AllowHideFold;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }

        private void Awake()
        {
            if (button)
            {
                button.onClick.AddListener(ClickNode);
            }

            if (tipsAgent != null)
            {
                tipsAgent.GetTips += GetTipsData;
                tipsAgent.DestoryTips += DestoryTipsData;
            }

            if (foldToggle)
            {
                // The toggle being on means the card is expanded, so the fold flag is its inverse.
                // Changes made by the user also apply to the children.
                foldToggle.onValueChanged.AddListener((bool on) => { SetFoldState(!on, true); });
            }
        }

        public void SetFoldState(bool fold, bool controlChildren)
        {
            // Catches a destroyed component, because this method is also reached from the deferred
            // call in SetData.
            if (!this)
            {
                return;
            }

            if (!organization)
            {
                return;
            }

            organization.Folded = fold;
            // While folded, the child count takes the place of the fold mark.
            childCountText.gameObject.SetActive(fold);
            foldMark.gameObject.SetActive(!fold);
            if (foldToggle)
            {
                // Sets the toggle without notifying so its Awake listener does not call back into
                // this method.
                foldToggle.SetIsOnWithoutNotify(!fold);
            }

            SetFoldToggleDisplayState(fold);

            if (!UI_OrganizationGraph.instance)
            {
                return;
            }

            // Folding changes the size of the block, so the shared child layout is marked dirty.
            UI_OrganizationGraph.instance.childSizeLayout.DelaySetDirty();

            if (UI_OrganizationGraph.instance.TryGetGraphBlock(organization, out CommonGraphBlock block) && block &&
                block.ChildRoot)
            {
                // Hides or shows the whole subtree area under this node.
                block.ChildRoot.gameObject.SetActive(!fold);
            }

            UI_OrganizationGraph.instance.CreateNode(organization);
            if (controlChildren)
            {
                if (organization.childs?.Count > 0)
                {
                    foreach (Organization child in organization.childs)
                    {
                        if (child && UI_OrganizationGraph.instance.TryGetNodeContainer(child, out NodeContainer container) &&
                            container)
                        {
                            // Passes the same fold state to each child's container. The lines are
                            // then redrawn because the visible nodes have changed.
                            container.SetFoldState(fold);
                        }
                    }
                }
                UI_OrganizationGraph.instance.RefreshLine();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
            {
                tween.SetForwardDirectionAndEnabled();
            }

        }

        protected override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            HighlightUtility.CleanHeightLightFrame(this);
        }

        /// <summary>
        /// The toggle is shown (forward tween) only when show is true and the organization has
        /// children. Any other case hides it (backward tween) unless AllowHideFold returns false.
        /// For example, show=true with 0 children takes the hide branch.
        /// </summary>
        public void SetFoldToggleDisplayState(bool show)
        {
            if (!foldToggle)
            {
                return;
            }
            if (show && organization.childs.Count > 0)
            {
                showFoldTween.PlayForwardFromStart();
                return;
            }
            if (AllowHideFold == null || AllowHideFold())
            {
                showFoldTween.PlayBackwardFromEnd();
            }
        }

        public virtual void SetData(Organization data)
        {
            organization = data;

            // Deferred by one frame and reads organization.Folded at the moment it runs.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
                {
                    if (!foldToggle)
                    {
                        return;
                    }

                    // Turning the toggle on silently and then setting isOn to false ensures a real
                    // change, so the Awake listener runs SetFoldState(true, true) and folds the
                    // children as well. An expanded node folds nothing else: it calls
                    // SetFoldState(false, false) directly.
                    foldToggle.SetIsOnWithoutNotify(true);
                    SetFoldToggleDisplayState(organization.Folded);
                    if (organization.Folded)
                    {
                        foldToggle.isOn = false;
                    }
                    else
                    {
                        SetFoldState(false, false);
                    }
                }, TimerScope.Game);
            // Same alias key that OnEnable adds again and OnDisable removes.
            SceneObjectLibrary.AddAliasEntities("OrganizationNode_" + organization.TemplateId, gameObject);
            if (organization.parent == null)
            {
                // Update later sets this object's active state from DisplayStressBearStress on
                // every frame.
                parentStressCunter.SetActive(false);
            }
            RefreshName();
            RefreshIcon();
            if (ManagementCoreRoot)
            {
                curWidget = null;

                foreach (OrganizationWidget widget in organization.modules)
                {
                    if (widget is ManagementWidget management)
                    {
                        curWidget = management;
                        break;
                    }
                }
                ManagementCoreRoot.SetActive(false);
                if (curWidget != null)
                {
                    ManagementCoreRoot.SetActive(true);
                    // Removing before adding keeps a repeated SetData on the same widget from
                    // subscribing twice.
                    curWidget.onItemChange -= SetManagementCoreData;
                    curWidget.onItemChange += SetManagementCoreData;
                    // Assumes at least three slot elements. These tip lambdas are added once per
                    // card and read curWidget when called.
                    if (!slotTipsBound)
                    {
                        slotTipsBound = true;
                        ManagementCoreSlotIcon[0].agent.GetTips += () => GetTips(0);
                        ManagementCoreSlotIcon[1].agent.GetTips += () => GetTips(1);
                        ManagementCoreSlotIcon[2].agent.GetTips += () => GetTips(2);
                    }
                    SetManagementCoreData();
                }
            }
            typeBG.color = ColorPlatteUtil.GetDepartmentTypeColor(data.type);
            if (organization.MapFacility == null)
            {
                createFacility.gameObject.SetActive(true);
            }
            else
            {
                createFacility.gameObject.SetActive(false);
            }
            // The input port is shown only when the organization has a parent. The output port is
            // shown only when it has children.
            inPort.gameObject.SetActive(data.parent);
            outPort.gameObject.SetActive(data.childs.Count > 0);
            // Widens the content only when children can hold organizations. Otherwise the width is
            // left as it is.
            if (data.ChildHoldAnyOrganization == true || (data.ChildHoldOrganizations != null && data.ChildHoldOrganizations.Count > 0))
            {
                content.sizeDelta = new Vector2(data.organizationBlockSizeX, content.sizeDelta.y);
            }
        }

        private void RefreshName()
        {
            if (nameText && organization)
            {
                nameText.text = organization.GetName();
            }
        }

        private void RefreshIcon()
        {
            if (icon && organization)
            {
                icon.sprite = organization.GetBigIcon();
            }
        }

        /// <summary>
        /// Builds the tip for management slot index. It returns null when there is no widget or
        /// slot. A locked slot shows a certificate tip if it has a member and a certificate entry.
        /// Without a member, a locked slot shows a missing-configuration tip when jobSlot is a
        /// SingleJobSlot, and null otherwise. An unlocked slot shows item card tips when it holds
        /// an item and a text tip when it is empty.
        /// </summary>
        private GameObject GetTips(int index)
        {
            if (curWidget?.slots == null)
            {
                return null;
            }
            if (!curWidget.slots.TryGetValue(index, out var slot))
            {
                return null;
            }
            if (slot.isLock())
            {
                if (slot.HasMember())
                {
                    if (curWidget.Certificate.TryGetValue(index, out var data))
                    {
                        return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("key管理者获得证书解锁槽位", "当该组织的管理者拥有{0}时，可以解锁该槽位", data.CertificateNameI18n.GetText()));
                    }
                }
                else if(curWidget.jobSlot is SingleJobSlot singleJobSlot)
                {
                    return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("key没有配置", "没有配置{0}", singleJobSlot.GetJobSlotName()));
                }
                return null;
            }
            if (slot.item != null)
            {
                var tips = ObjectTable.GetUIDataInstanceComponment<GameItemCardTips>("GameItemCardTips", UILayer.MiddleUI);
                tips.SetData(slot.item, curWidget?.organization);
                return tips.gameObject;
            }
            else
            {
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("未安排管理模块"));
            }

        }

        /// <summary>
        /// Undoes the subscriptions made in SetData and Awake.
        /// </summary>
        private void OnDestroy()
        {
            if (curWidget != null)
            {
                curWidget.onItemChange -= SetManagementCoreData;
            }

            if (tipsAgent != null)
            {
                tipsAgent.GetTips -= GetTipsData;
                tipsAgent.DestoryTips -= DestoryTipsData;
            }
        }

        /// <summary>
        /// Refreshes every slot's marks, sprite, background color and click handler from
        /// curWidget.slots.
        /// </summary>
        private void SetManagementCoreData()
        {
            if (curWidget != null)
            {
                for (int i = 0; i < curWidget.slots.Count; i++)
                {
                    var slot = curWidget.slots[i];
                    var isLock = slot.isLock();
                    ManagementCoreSlotIcon[i].emptyMark.enabled = slot.item == null && !isLock;
                    ManagementCoreSlotIcon[i].icon.enabled = slot.item != null && !isLock;
                    ManagementCoreSlotIcon[i].lockMark.enabled = isLock;

                    // Backgrounds: the awesome color for an item with instance data, the normal
                    // color for an empty unlocked slot, and Disable for everything else, including
                    // locked slots and items without instance data.
                    if (slot.instanceDatas != null && slot.item != null)
                    {
                        ManagementCoreSlotIcon[i].icon.sprite = slot.instanceDatas[0].icon;
                        ManagementCoreSlotIcon[i].BG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
                    }
                    else if (slot.item == null && !isLock)
                    {
                        ManagementCoreSlotIcon[i].BG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                    }
                    else
                    {
                        ManagementCoreSlotIcon[i].BG.color = ColorPlatteUtil.GlobalTable.Disable;
                    }

                    // Clearing first keeps repeated item-change refreshes from stacking click
                    // handlers.
                    ManagementCoreSlotIcon[i].button.onClick.RemoveAllListeners();
                    // Copies the loop variable so each closure captures its own slot index.
                    int index = i;
                    ManagementCoreSlotIcon[i].button.onClick.AddListener(() =>
                    {
                        HighLightItem(index);
                    });
                }
            }
        }

        public void HighLightItem(int index)
        {
            if (curWidget == null) return;
            curWidget.HeightLightItem(index);
        }

        private float bearStressDifficulty;
        private float bearStressAbility;
        string bearStressCounterText;
        /// <summary>
        /// Caches the "difficulty/ability" text and rebuilds it only when either value moves by
        /// more than Epsilon, so Update does not format a new string every frame. The "0" format
        /// rounds: 12.4 and 30 give "12/30". The cached floats start at 0, so the text stays null
        /// until one value differs from 0.
        /// </summary>
        string GetBearStressCounterText()
        {
            if (Mathf.Abs(bearStressDifficulty - organization.BearStress.Difficulty) > Mathf.Epsilon ||
                Mathf.Abs(bearStressAbility - organization.BearStress.Ability) > Mathf.Epsilon)
            {
                bearStressDifficulty = organization.BearStress.Difficulty;
                bearStressAbility = organization.BearStress.Ability;
                bearStressCounterText = $"{organization.BearStress.Difficulty:0}/{organization.BearStress.Ability:0}";
            }
            return bearStressCounterText;
        }
        private float giveStressAbilitySurplus;
        string giveStressCounterText;
        /// <summary>
        /// Same caching for the give-stress surplus, which is shown as a single rounded number.
        /// </summary>
        string GetGiveStressCounterText()
        {
            if (Mathf.Abs(giveStressAbilitySurplus - giveStress.abilitySurplus) > Mathf.Epsilon)
            {
                giveStressAbilitySurplus = giveStress.abilitySurplus;
                giveStressCounterText = $"{giveStress.abilitySurplus:0}";
            }
            return giveStressCounterText;
        }
        private int childCount;
        private string childCountString;
        /// <summary>
        /// Rebuilds the string only when the child count changes. childCount starts at 0, so an
        /// organization with no children leaves the string null.
        /// </summary>
        string GetChildCountString()
        {
            if (childCount != organization.childs.Count)
            {
                childCount = organization.childs.Count;
                childCountString = childCount.ToString();
            }

            return childCountString;
        }
        /// <summary>
        /// Polls the organization every frame because these values have no change events here.
        /// </summary>
        public void Update()
        {
            if (!organization)
            {
                return;
            }
            if (organization.MapFacility == null)
            {
                createFacility.gameObject.SetActive(true);
            }
            else
            {
                createFacility.gameObject.SetActive(false);
            }

            parentStressCunter.SetActive(organization.DisplayStressBearStress);
            GiveStressCunter.SetActive(organization.DisplayGiveStress);
            BareStressCounter.text = GetBearStressCounterText();
            if (BareStressBG)
            {
                BareStressBG.color = organization.BearStress.abilitySurplus >= 0f
                    ? ColorPlatteUtil.GlobalTable.ManagementAbility
                    : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }

            if (GiveStressBG)
            {
                GiveStressBG.color = organization.BearStress.abilitySurplus >= 0f
                    ? ColorPlatteUtil.GlobalTable.ManagementDifficulty
                    : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }


            // The warning shows while the bear-stress surplus is negative.
            Warning.SetActive(organization.BearStress.abilitySurplus < 0f);

            // Refills giveStress before it is read for the counter text.
            organization.CalculateGiveStress(giveStress, true);
            GiveStressCounter.text = GetGiveStressCounterText();
            if (childCountText)
            {
                childCountText.text = GetChildCountString();
            }
            if(foldRedPoint)
            {
                // The red point appears only on a folded node when some hidden descendant is over
                // capacity.
                foldRedPoint.SetActive(organization.Folded && CheckRed(organization));
            }

            // Depth-first search that skips the starting organization itself and returns true at
            // the first descendant with a negative surplus.
            bool CheckRed(Organization org)
            {
                if(org != organization && org.BearStress.abilitySurplus < 0f)
                {
                    return true;
                }

                foreach (Organization child in org.childs)
                {
                    if(CheckRed(child))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Paired with GetTipsData on tipsAgent and destroys the tip object that it created.
        /// </summary>
        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
        
        /// <summary>
        /// Builds the node tooltip with every section shown (ShowType.All).
        /// </summary>
        public GameObject GetTipsData()
        {
            var tips = ObjectTable.GetUIDataInstanceComponment<OrganizationGraphNodeTips>("", UILayer.MiddleUI);
            tips.Type = OrganizationGraphNodeTips.ShowType.All;
            tips.SetData(organization);

            return tips.gameObject;
        }

        /// <summary>
        /// Without a map facility, the click closes all UI states and starts building one in Add
        /// mode. With a facility, it selects the organization on the map and opens the inspector's
        /// crew page. In both cases the highlight frame is cleared.
        /// </summary>
        public void ClickNode()
        {
            if (organization.MapFacility == null)
            {
                OrganizationBuilder.OrganzationBuildConfig config = FacilityPartPage.CreateConfig(organization);
                UI_Main.Instance.PopAllStates();
                GlobalToolsModule.organizationBuilder.StartBuild(AreaBuilder.ModifiMode.Add, config);
            }
            else
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(organization);
                if (ObjectInspectorPanel.Instance)
                {
                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
                }
            }
            HighlightUtility.CleanHeightLightFrame(this);
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        public override object GetDataObject()
        {
            return organization;
        }

        /// <summary>
        /// Adds the alias again because OnDisable removed it, and refreshes the name and icon to
        /// pick up changes made while disabled. The hover tween is hidden in focus mode.
        /// </summary>
        private void OnEnable()
        {
            if (organization != null)
            {
                SceneObjectLibrary.AddAliasEntities("OrganizationNode_" + organization.TemplateId, gameObject);
            }

            if (tween)
            {
                tween.gameObject.SetActive(!Singleton<FocusManager>.Instance.IsFocusMode);
            }
            Module<OrganizationModule>.Instance.OnOrganizationIconChanged += OnOrganizationIconChanged;
            Module<OrganizationModule>.Instance.OnOrganizationNameChanged += OnOrganizationNameChanged;
            RefreshName();
            RefreshIcon();
        }

        private void OnOrganizationNameChanged(OrganizationBase obj)
        {
            // The module event fires for any organization, so changes to other organizations are
            // ignored.
            if (obj != organization)
            {
                return;
            }
            RefreshName();
        }

        private void OnOrganizationIconChanged(OrganizationBase obj)
        {
            if (obj != organization)
            {
                return;
            }
            RefreshIcon();
        }

        /// <summary>
        /// Balances the subscriptions and the alias registration made in OnEnable.
        /// </summary>
        private void OnDisable()
        {
            Module<OrganizationModule>.Instance.OnOrganizationIconChanged -= OnOrganizationIconChanged;
            Module<OrganizationModule>.Instance.OnOrganizationNameChanged -= OnOrganizationNameChanged;
            if (organization != null)
            {
                SceneObjectLibrary.RemoveAliasEntities("OrganizationNode_" + organization.TemplateId, gameObject);
            }

        }
    }
}
