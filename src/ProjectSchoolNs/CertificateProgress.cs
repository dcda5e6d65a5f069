/*
 * Shows how far the staff member in a job slot has got toward one certificate. SetData stores the
 * slot and certificate, fills the certificate block and sets its tooltip. Update then polls every
 * frame and sets the slider to the member's accumulated value divided by the certificate's
 * capacity, or to 0 when there is no staff member or no progress entry.
 */
using Zennerix.OrganizationSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs
{
    public class CertificateProgress : UIInfoWidget<(JobSlot,CertificateData)>
    {
        public CertificateUIBlock_small certificateBlock;
        public SampleSlider slider;

        JobSlot slot;
        CertificateData data;
        CertificateItem item;
        public override void SetData((JobSlot,CertificateData) data)
        {
            base.SetData(data);
            this.data = data.Item2;
            this.slot = data.Item1;
            this.certificateBlock.SetData(this.data);
            // The tooltip is a localized prefix, a newline, then the certificate's name.
            this.certificateBlock.tips.OverrideTipsData =FrameworkNs.Framework.I18nMgr.GetText("正在考取证书：")+ "\n" + this.data.GetCertificateName();
        }

        void Update()
        {
            // The null-conditional chain covers an empty slot or a member without a job; a staff
            // member with no entry for this certificate id also falls through to 0.
            if (this.slot?.GetMember()?.Job is Staff staff && staff.Certificates.TryGetValue(this.data.Id,out var item))
            {
                // For example, an item value of 30 against a capacity of 120 gives a slider value
                // of 0.25.
                float value = item.Value / this.data.Capacity;
                slider.value = value;
            }
            else
            {
                slider.value = 0;
            }
         }
    }
}
