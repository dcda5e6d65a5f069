/*
 * Base for one display variant of a facility title. It binds a facility, keeps its harvest and
 * red-point links, and redraws the name, icon, build tool, progress bar and harvest badge on
 * request. SetData has to run before RefreshUI, since every refresh reads the bound facility.
 * Selecting shows the build tool unless focus mode is on, and Show and Hide play the display tween
 * forward or backward.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public abstract class FacilityTitleDisplay : MonoBehaviour, IHighlightFrameTarget
    {
        [SerializeField] protected TweenPlayer displayTween;
        [SerializeField] protected Button selectBtn;

        [SerializeField] protected SimpleContentUI harvestUI;

        [SerializeField] protected UI_AreaBuildToolPanel buildTool;
        [SerializeField] protected GameObject progressGo;
        [SerializeField] protected Image progressImg;

        [SerializeField] protected RedPointDisplay redPointDisplay;
        /// <summary>
        /// Red-point keys for the bound organization, rebuilt on each SetData and handed to
        /// redPointDisplay in RefreshUI.
        /// </summary>
        protected List<string> redPointFullNames = new List<string>();

        [SerializeField] protected Image facilityIcon;

        protected HarvestWidget harvestWidget;
        protected MapFacility mapFacility;
        /// <summary>
        /// Kept so the next SetData can remove the previous alias registration.
        /// </summary>
        private string alias;

        /// <summary>
        /// Button listeners are added once here, so repeated SetData calls do not stack them.
        /// </summary>
        protected virtual void Awake()
        {
            if (selectBtn)
            {
                selectBtn.onClick.AddListener(SelectFacility);
            }

            if (harvestUI)
            {
                harvestUI.Btn.onClick.AddListener(SelectHarvest);
            }
        }

        protected virtual void OnDestroy()
        {
            harvestWidget = null;
            mapFacility = null;
        }


        /// <summary>
        /// Unhooks the previous harvest widget and alias before binding the new organization, so
        /// rebinding the same display does not stack handlers or registrations. Example: a Class
        /// with Id 7 yields the keys Organization.State.7 and ClassSchedule.S.7.
        /// </summary>
        public virtual void SetData(MapFacility mapFacility)
        {
            this.mapFacility = mapFacility;
            Organization organization = mapFacility.Owner;
            if (harvestWidget != null)
            {
                harvestWidget.OnHarvestChanged -= OnHarvestChanged;
            }

            if (!string.IsNullOrEmpty(alias))
            {
                SceneObjectLibrary.RemoveAliasEntities(alias, gameObject);
            }

            redPointFullNames.Clear();
            if (organization != null)
            {
                // The names are cleared first, so calling SetData again on the same display does
                // not add duplicates.
                redPointFullNames.Add($"Organization.State.{organization.Id}");
                if (organization is Class)
                {
                    redPointFullNames.Add($"ClassSchedule.S.{organization.Id}");
                }

                harvestWidget = organization.modules.FirstT<HarvestWidget>();
                if (harvestWidget != null)
                {
                    harvestWidget.OnHarvestChanged += OnHarvestChanged;
                }

                alias = "FacilityTitle_" + organization.TemplateId;
                if (!string.IsNullOrEmpty(alias))
                {
                    SceneObjectLibrary.AddAliasEntities(alias, gameObject);
                }
            }
        }

        /// <summary>
        /// Full redraw; FacilityTitleUI calls it when this display becomes active and when a
        /// refresh is requested.
        /// </summary>
        public virtual void RefreshUI()
        {
            RefreshFacilityName();
            RefreshFacilityIcon();
            buildTool.SetMapFacility(mapFacility);
            // Null is set before the list, so the display resets before it takes the current
            // names.
            redPointDisplay.SetFullNames(null);
            redPointDisplay.SetFullNames(redPointFullNames);

            UpdateFacilityState();
            RefreshHarvestUI();
        }

        /// <summary>
        /// Does nothing in the base class; subclasses override it to draw the name.
        /// </summary>
        public virtual void RefreshFacilityName()
        {
        }


        public virtual void RefreshFacilityIcon()
        {
            // With no owning organization the icon is cleared.
            facilityIcon.sprite = mapFacility.Owner != null ? mapFacility.Owner.GetIcon(false) : null;
        }


        /// <summary>
        /// A negative progress hides the bar; otherwise the value becomes the fill amount, so 0.25
        /// fills a quarter of the image.
        /// </summary>
        public virtual void UpdateFacilityState()
        {
            float progress = mapFacility.FacilityState.Getprogress();

            if (progress < 0)
            {
                progressGo.SetActive(false);
                return;
            }

            progressImg.fillAmount = progress;
            progressGo.SetActive(true);
        }

        /// <summary>
        /// Opens the reward panel only when there is at least one harvest; applying collects
        /// through the widget and flies the badge to the bag button.
        /// </summary>
        private void SelectHarvest()
        {
            if (harvestWidget?.Harvests is not {Count: > 0})
            {
                return;
            }

            var panel = ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>();
            panel.SetData(harvestWidget);
            panel.OnApply += () =>
            {
                harvestWidget.Collect();
                UI_Main.Instance.FlyToBagButton(harvestUI.gameObject);
            };
        }

        private void SelectFacility()
        {
            if (mapFacility.Owner != null)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(mapFacility.Owner);
            }

            HighlightUtility.CleanHeightLightFrame(this);
        }

        private void OnHarvestChanged()
        {
            // Unity's null check on this skips calls that arrive after the object is destroyed,
            // and inactive displays wait for their next RefreshUI.
            if (!this || !gameObject.activeSelf)
            {
                return;
            }

            RefreshHarvestUI();
        }

        private void RefreshHarvestUI()
        {
            // Example: with three harvests the badge shows the last one's icon and a count of 3;
            // with none, or with no widget, the badge is hidden.
            if (harvestWidget?.Harvests is not {Count: > 0} harvests)
            {
                harvestUI.Visible = false;
                return;
            }

            harvestUI.Visible = true;
            harvestUI.Icon.sprite = harvests[^1].Item.Icon;
            harvestUI.RedPointView.UpdateState(harvests.Count);
        }

        public virtual void Select()
        {
            // In focus mode the build tool is left as it is on both select and deselect.
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
            {
                buildTool.gameObject.SetActive(true);
            }
        }

        public virtual void DeSelect()
        {
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
            {
                buildTool.gameObject.SetActive(false);
            }
        }

        public void Show()
        {
            TweenUtil.PlayForwardFromStart(displayTween);
        }

        public void Hide()
        {
            TweenUtil.PlayBackwardFromEnd(displayTween);
        }
    }
}
