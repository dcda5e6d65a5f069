/*
 * Lists a character's unlocked certificates and rebuilds the list whenever the cultivation module
 * reports a certificate being unlocked or completed. Subscriptions are added in OnEnable and
 * removed in OnDisable, so a hidden panel gets no events. Instead it rebuilds from its stored
 * character on the next enable.
 */
using Zennerix;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using System.Linq;
using FrameworkNs;
using UnityEngine;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs
{
    public class CertificateListModule : UIInfoWidget<Character>
    {
        [SerializeField] RectTransform certificateRoot;
        [SerializeField] GameObject contentObject;
        [SerializeField] GameObject nullObject;

        private void OnEnable()
        {
            Module<CultivationModule>.Instance.OnStuffUnlockCertification += OnStuffUnlockCertification;
            Module<CultivationModule>.Instance.OnStuffCompleteCertification += OnStuffUnlockCertification;
            // What was unlocked while the page was hidden shows once it is enabled again.
            if (data != null)
            {
                SetData(data);
            }
        }

        /// <summary>
        /// Any unlock or completion, for any staff member, triggers a full rebuild for the shown
        /// character; the event's certificate is not examined.
        /// </summary>
        private void OnStuffUnlockCertification(Staff staff, CertificateItem certificateItem)
        {
            if (staff?.CharacterEntity == null)
            {
                return;
            }

            if (data==null)
            {
                return;
            }
            
            SetData(data);
        }

        private void OnDisable()
        {
            Module<CultivationModule>.Instance.OnStuffUnlockCertification -= OnStuffUnlockCertification;
            Module<CultivationModule>.Instance.OnStuffCompleteCertification -= OnStuffUnlockCertification;
        }

        public override void SetData(Character data)
        {
            base.SetData(data);
            // Clearing first keeps repeated calls from stacking duplicate blocks.
            Helpers.DestroyAllChild(certificateRoot);
            // Only a Staff job with a certificate map lists anything. Otherwise the method returns
            // before the empty-state objects are toggled.
            if (data.Job is not Staff { Certificates: not null } staff)
            {
                return;
            }

            // Sorted by state in enum order; NotUnlock entries are skipped just below.
            foreach (var certificateItem in staff.Certificates.Values.OrderBy(c => c.State))
            {
                if (certificateItem.State == CertificateState.NotUnlock)
                {
                    continue;
                }

                // A block is created only when the certificate has config data.
                if (Module<CultivationModule>.Instance.TryGetCertificateData(certificateItem.CertificateId, out var certificateData))
                {
                    var ui = ObjectTable.GetUIDataInstanceComponment<CertificateUIBlock_detail>("", UILayer.MiddleUI, certificateRoot);
                    ui.SetData(staff, certificateItem);
                }
            }
            nullObject.SetActive(certificateRoot.childCount == 0);
            contentObject.SetActive(certificateRoot.childCount != 0);
        }
    }
}
