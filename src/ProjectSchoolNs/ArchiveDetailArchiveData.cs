/*
 * Serializable summary record for one save, tagged with the "DetailInfo" archive identity. It
 * holds only plain public fields about the school, its start settings, time values and the mod and
 * DLC versions, with no logic of its own, so any checks on these values lie with whoever reads
 * them.
 */
using System;
using FrameworkNs.ArchiveNs;
using ModFrameworkNs;
using ProjectSchoolNs.DLCNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable, ArchiveDataIdentity("DetailInfo")]
    public class ArchiveDetailArchiveData : ArchiveData, IArchiveInfoData
    {
        public GameStartParameter GameStartParameter;
        
        public long TimeTicks;
        
        public string SchoolName;
        
        public int SchoolLevel;
        
        public int SchoolCharacterCount;
        
        public int SchoolMoney;
        
        public string PresidentName;
        
        public long PlayTimeTicks;
        
        public long StartGameTime;
        
        public ModVersion[] ModVersions;

        public DLCVersion[] DLCVersions;
    }
}
