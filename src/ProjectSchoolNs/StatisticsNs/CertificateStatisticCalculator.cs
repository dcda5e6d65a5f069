/*
 * Counts certificates that staff complete through CultivationModule. A completion counts only if
 * three things hold: the staff kind matches objectType, the certificate's state is Unlock, and
 * either anyCertificate is set or the certificate's id equals certificateId. Each counted
 * completion adds one.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class CertificateStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyCertificate;

        [SerializeField, CertificateSelector] private long certificateId;

        [SerializeField] private ObjectType objectType;

        enum ObjectType
        {
            Teacher,
            OtherStaff
        }

        protected override void OnSetup()
        {
            Module<CultivationModule>.Instance.OnStuffCompleteCertification += OnStuffCompleteCertification;
        }

        protected override void OnShutdown()
        {
            Module<CultivationModule>.Instance.OnStuffCompleteCertification -= OnStuffCompleteCertification;
        }

        private void OnStuffCompleteCertification(Staff arg1, CertificateItem arg2)
        {
            // Filters by staff kind: a Teacher setting rejects anyone who is not a Teacher, and an
            // OtherStaff setting rejects anyone who is not OtherStaff.
            switch (objectType)
            {
                case ObjectType.Teacher when arg1 is not Teacher:
                case ObjectType.OtherStaff when arg1 is not OtherStaff:
                    return;
            }

            // A completion event whose certificate is in any state other than Unlock adds nothing,
            // even when anyCertificate is set.
            if (arg2.State != CertificateState.Unlock)
            {
                return;
            }

            if (anyCertificate)
            {
                AddOne();
                return;
            }

            if (arg2.CertificateId == certificateId)
            {
                AddOne();
            }
        }
    }
}
