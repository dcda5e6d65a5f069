/*
 * Shows a facility's title panel with an owner name, a mark bar and a state badge whose text, text
 * color, background tint and alignment depend on the facility's current state object. RefreshUI
 * and RefreshFacilityName extend the base refresh with the bar and the owner name.
 * UpdateFacilityState restyles the badge only when the state reference has changed since the last
 * call, and calls the base update on both paths.
 */
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using TMPro;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    public sealed class DetailFacilityTitleDisplay : FacilityTitleDisplay
    {
        [SerializeField] private GameObject stateGo;
        [SerializeField] private TextMeshProUGUI facilityStateTxt;
        [SerializeField] private UnityEngine.UI.Image stateBG;
        [SerializeField] private FacilityMarkBar bar;
        [SerializeField] private TMP_Text facilityNameTxt;

        /// <summary>
        /// Last state object styled, compared by reference; it starts null, so the first call
        /// always styles the badge.
        /// </summary>
        IFacilityState oldFacilityState;
        public override void RefreshUI()
        {
            base.RefreshUI();
            bar.SetData(mapFacility);
        }
        public override void RefreshFacilityName()
        {
            base.RefreshFacilityName();
            facilityNameTxt.text = mapFacility.Owner.GetName();
        }

        public override void UpdateFacilityState()
        {
            var state = mapFacility.FacilityState;
            if (oldFacilityState == state)
            {
                base.UpdateFacilityState();
                return;
            }
            oldFacilityState = state;
            var str = state.GetName();
            // A state with no display name hides the whole badge instead of showing an empty
            // label; the old text and colors stay set but unseen.
            if (string.IsNullOrEmpty(str))
            {
                stateGo.SetActive(false);
            }
            else
            {
                facilityStateTxt.text = str;
                // Defaults are a faint black background at alpha 0.1, the good color and centered
                // text; each case below overrides only what differs, e.g. CloseState tints the
                // background with the bad color at alpha 0.2.
                var bgColor = new Color(0, 0, 0, 0.1f);
                Color targetColor = ColorPlatteUtil.GlobalTable.KeyColor_good;
                TextAlignmentOptions alignmentOptions = TextAlignmentOptions.Midline;
                // Type patterns pick the case matching the state's runtime type; states not listed
                // keep the defaults.
                switch (state)
                {
                    case OpenState:
                        break;
                    case CloseState:
                        bgColor = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColor_bad,0.2f);
                        targetColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        break;
                    case WorkState:
                        break;
                    case UnworkState:
                        targetColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        break;
                    case Zennerix.OrganizationSystem.ProcesserState:
                        break;
                    case ProjectSchoolNs.CourseNs.Lesson:
                        targetColor = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                        alignmentOptions= TextAlignmentOptions.MidlineLeft;
                        break;
                    case ProjectSchoolNs.TechnologyNs.ResearchFacilityState:
                        targetColor = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                        alignmentOptions = TextAlignmentOptions.MidlineLeft;
                        break;
                    default:
                        break;
                }
                facilityStateTxt.color = targetColor;
                facilityStateTxt.alignment = alignmentOptions;
                stateBG.color = bgColor;
                stateGo.SetActive(true);
            }

            base.UpdateFacilityState();
        }
    }
}
