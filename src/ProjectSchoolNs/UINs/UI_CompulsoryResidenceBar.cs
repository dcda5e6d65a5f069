/*
 * Bar for a compulsory residence facility: SetData shows a localized toggle with the facility's
 * open state, and toggle changes call SetOpen on the bound facility when one is set.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine.Events;

namespace ProjectSchoolNs.UINs
{
    public class UI_CompulsoryResidenceBar : UIInfoWidget<CompulsoryResidence>
    {
        public SettingElement_toggle OpenToggle;
        public override void SetData(CompulsoryResidence data)
        {
            base.SetData(data);

            OpenToggle.SetData(Framework.I18nMgr.GetText("强制住宿"), data.isOpen, OnValueChanged);
        }

        private void OnValueChanged(bool arg0)
        {
            if (data != null)
            {
                data.SetOpen(arg0);
            }
        }
    }
}
