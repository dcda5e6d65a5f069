/*
 * Shows a principal power widget's modify value as one row and collapses the row when there is
 * nothing to show. BeforeChangeData and AfterChangeData move the RefreshUI subscription from the
 * old widget's OnChanged event to the new one. RefreshUI then either hides Root with zero layout
 * heights or shows it at 40 units with the value text.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs.OrganizationalNs
{
    public class UI_PrincipalPowerWidgetBar : DataUIBase<PrincipalPowerWidget>
    {
        public TextMeshProUGUI pointHandler;
        public GameObject Root;
        public LayoutElement element;

        protected override void BeforeChangeData(PrincipalPowerWidget oldData)
        {
            base.BeforeChangeData(oldData);
            if (oldData == null)
            {
                return;
            }
            oldData.OnChanged -= RefreshUI;
        }

        protected override void AfterChangeData(PrincipalPowerWidget newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
            {
                return;
            }
            // Removing the handler before adding it keeps a single subscription when the same
            // widget is assigned again.
            newData.OnChanged -= RefreshUI;
            newData.OnChanged += RefreshUI;
        }

        protected override void RefreshUI(PrincipalPowerWidget data)
        {
            // A destroyed Unity object compares equal to null, so this stops an event from
            // updating a destroyed bar.
            if (this == null)
            {
                return;
            }

            if (data == null)
            {
                return;
            }

            if (data == null || data.organization == null || data.modifyValue == 0)
            {
                Root.SetActive(false);
                // Zeroing all three heights lets the parent layout close the row completely
                // instead of keeping an empty 40-unit gap.
                element.flexibleHeight = 0;
                element.preferredHeight = 0;
                element.minHeight = 0;
                return;
            }
            Root.SetActive(true);

            element.flexibleHeight = 40f;
            element.preferredHeight = 40f;
            element.minHeight = 40f;

            pointHandler.text = data.modifyValue.ToString();
        }
    }

}
