/*
 * Extends the facility title with a wonder progress title, a class label and selection tweens.
 * SetData looks up the wonder linked to the facility's organization, and RefreshUI passes it to
 * the wonder title, hiding that title when none exists. RefreshFacilityName shows a short class
 * code and resizes the badge to fit it. Select and DeSelect play or reset the exhibition and build
 * tool tweens, and the build tool tween is left alone in focus mode.
 */
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class SimpleFacilityTitleDisplay : FacilityTitleDisplay
    {
        [SerializeField] private WonderProgressTitle wonderTitle;
        [SerializeField] private TMP_Text classNameTxt;

        [SerializeField] private RectTransform classBGRect;
        [SerializeField] private RectTransform classInfoRect;

        [SerializeField] private TweenPlayer exhibitionTween;
        [SerializeField] private TweenPlayer buildToolTween;

        private Wonder wonder;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            wonder = null;
        }

        public override void SetData(MapFacility mapFacility)
        {
            base.SetData(mapFacility);
            // Cleared first so a facility without an organization does not keep the wonder from a
            // previous SetData call.
            wonder = null;
            if (mapFacility.organization)
            {
                Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(mapFacility.organization.Id, out wonder);
            }
        }

        public override void RefreshUI()
        {
            base.RefreshUI();

            wonderTitle.SetData(wonder);
            // The wonder title still receives null before it is hidden, so it can clear its own
            // state.
            if (wonder == null)
                wonderTitle.gameObject.SetActive(false);
        }

        public override void RefreshFacilityName()
        {
            base.RefreshFacilityName();

            Class @class = mapFacility.Owner as Class;
            if (@class != null)
            {
                // The label joins grid level and instance number, so level 3 and instance 2 give
                // "3-2".
                classNameTxt.text = $"{@class.gridLevel}-{@class.InstanceNumber}";
                classNameTxt.gameObject.SetActive(true);
                // The background widens from 50 to 100 for the label, and the info rect moves left
                // by 25, half the added width.
                classBGRect.sizeDelta = new Vector2(100, 50);
                classInfoRect.localPosition = new Vector3(-25, 0, 0);
            }
            else
            {
                classNameTxt.gameObject.SetActive(false);
                classBGRect.sizeDelta = new Vector2(50, 50);
                classInfoRect.localPosition = new Vector3(0, 0, 0);
            }
        }

        public override void Select()
        {
            base.Select();
            wonderTitle.Evade(false);
            exhibitionTween.PlayForwardFromStart();
            // In focus mode the build tool tween is neither played here nor reset in DeSelect.
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
                buildToolTween.PlayForwardFromStart();
        }

        public override void DeSelect()
        {
            base.DeSelect();
            // Setting normalizedTime to 0 snaps back to the start pose without playing in reverse.
            exhibitionTween.normalizedTime = 0;
            wonderTitle.Evade(true);
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
                buildToolTween.normalizedTime = 0;
        }
    }
}
