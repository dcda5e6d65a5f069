/*
 * A serializable value pairing a certificate id with its value, state, source type and obtain
 * time. The constructor sets only the id and state from its arguments and resets every other
 * field. ToString asks the cultivation module for the certificate's data to produce a display
 * name.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.CertificateNs
{
    [Serializable]
    public struct CertificateItem
    {
        [CertificateSelector] public long CertificateId;

        public float Value;

        public CertificateState State;

        public CertificateSourceType SourceType;

        public GameTimePoint obtainTime;
        /// <summary>
        /// Value starts at 0, obtainTime at its default and SourceType at Default; callers set
        /// these afterwards.
        /// </summary>
        public CertificateItem(long certificateId, CertificateState state)
        {
            CertificateId = certificateId;
            Value = 0;
            State = state;
            obtainTime = default;
            SourceType = CertificateSourceType.Default;
        }

        public override string ToString()
        {
            // When no data exists for the id, the raw id number is returned as text instead of a
            // name.
            if (Module<CultivationModule>.Instance.TryGetCertificateData(CertificateId, out var data))
            {
                return data.GetCertificateName();
            }
            return CertificateId.ToString();

        }
    }
}
