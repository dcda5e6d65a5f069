/*
 * Shows a small block for each unlocked certificate of a staff character, drawing blocks from a
 * pool created on first refresh.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class StaffCertificateWidget : DataUIBase<Character>
    {
        public Transform CertificateRoot;

        SimpleElementContainer<CertificateUIBlock_small> certificateUIBlocks;

        CertificateUIBlock_small CreateCertificateUIBlock() => ObjectTable.GetUIDataInstance("CertificateUIBlock_small", UILayer.MiddleUI, CertificateRoot).GetComponent<CertificateUIBlock_small>();
        protected override void RefreshUI(Character data)
        {
            // Null or non-staff characters return without touching the current blocks.
            if (data == null || data.Job is not Staff staff)
            {
                return;
            }
            if (certificateUIBlocks == null)
            {
                certificateUIBlocks = new(CreateCertificateUIBlock);
            }
            using (var scope = certificateUIBlocks.InitVisibleElementByScope())
                foreach (var (_, citem) in staff.Certificates)
                {
                    // Certificates in any state other than Unlock are skipped.
                    if (citem.State != CertificateState.Unlock)
                    {
                        continue;
                    }
                    // Certificate data is looked up by id and handed to the block together with
                    // the staff's certificate item.
                    Module<CultivationModule>.Instance.TryGetCertificateData(citem.CertificateId, out CertificateData cdata);
                    var uiBlock = scope.TakeOne();
                    uiBlock.SetData(cdata, citem);
                }
        }
    }
}
