/*
 * Lists the certificate graph assets that CultivationModule loads in OnCreate; each entry pairs a
 * graph Id with its asset Path.
 */
using System.Collections.Generic;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using Zennerix.School.CertificateSystem;
using UnityEngine;

namespace ProjectSchoolNs.CertificateNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/CultivationModuleConfig", fileName = "CultivationModuleConfig")]
    public class CultivationModuleConfig : ScriptableObject, IConfig,IBeforeBuildConfig
    {
        public List<CertificateGraphPath> CertificateGraphPaths = new List<CertificateGraphPath>();
    }
    [System.Serializable]
    public struct CertificateGraphPath : IAssetVirtualReference<long>, IAssetVirtualReference
    {
        public long Id;
        public string Path;
        /// <summary>
        /// Explicit interface members expose Path as the virtual path and Id as the key.
        /// </summary>
        string IAssetVirtualReference.VirtualPath => Path;
        long IAssetVirtualReference<long>.Key => Id;
    }
}
