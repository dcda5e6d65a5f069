/*
 * Shows the school badge's background and icon images; with autoRefresh on, it keeps them in sync
 * with SchoolModule by loading the current badge on enable and subscribing to its change event
 * while enabled.
 */
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    public class SchoolBadgeUIWidget : DataUIWidgetBase<SchoolBadgeData>
    {
        [SerializeField] private Image bg;
        [SerializeField] private Image icon;
        [SerializeField] private bool autoRefresh = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (autoRefresh)
            {
                Module<SchoolModule>.Instance.OnSchoolBadgeChanged += OnSchoolBadgeChanged;
                SetData(Module<SchoolModule>.Instance.SchoolBadgeData);
                // Asks the masking components in this hierarchy to recompute their stencil state
                // after the images may have changed.
                MaskUtilities.NotifyStencilStateChanged(this);
            }
        }

        private void OnSchoolBadgeChanged()
        {
            SetData(Module<SchoolModule>.Instance.SchoolBadgeData);
        }

        protected override void OnDisable()
        {
            if (autoRefresh)
            {
                Module<SchoolModule>.Instance.OnSchoolBadgeChanged -= OnSchoolBadgeChanged;
            }
            base.OnDisable();
        }

        protected override void RefreshUI(SchoolBadgeData data)
        {
            // Updates that arrive while the widget is inactive are dropped; with autoRefresh,
            // OnEnable reloads the badge data when the widget becomes active again.
            if (!isActiveAndEnabled)
            {
                return;
            }
            Module<SchoolModule>.Instance.SchoolBadgeData.Bg.ConfigUIImage(bg);
            Module<SchoolModule>.Instance.SchoolBadgeData.Icon.ConfigUIImage(icon);
            MaskUtilities.NotifyStencilStateChanged(this);
        }
    }
}
