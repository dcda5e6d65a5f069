/*
 * Saved per-game school state, archived under the identity School.SchoolData. It holds the name,
 * currency, unlocked structures and decorations, suit ids, level, term and song choices.
 */
using FrameworkNs.ArchiveNs;
using UnityEngine;
using ProjectSchoolNs.SchoolNs;
using UnityEngine.Serialization;
using FrameworkNs;
using System;
using ModFrameworkNs.Publish;
using static UnityEngine.UI.Image;

namespace ProjectSchoolNs.SchoolNs
{


    [Serializable]
    [ArchiveDataIdentity("School.SchoolData")]
    public class SchoolModuleArchiveData : ArchiveData
    {
        /// <summary>
        /// Serialized privately and exposed through the SchoolName property.
        /// </summary>
        [SerializeField] private string schoolName;

        public string SchoolName
        {
            get { return schoolName; }
            set { schoolName = value; }
        }
        public CurrencyPacket CurrencyPacket;
        public long[] unlockprocedureStructure;


        public SchoolBadgeData SchoolBadgeData = new SchoolBadgeData();

        /// <summary>
        /// For a fresh instance the unlock arrays start empty rather than null.
        /// </summary>
        public long[] UnlockFurnitures = new long[0];
        public int[] UnlockGround = new int[0];
        public int[] UnlockWall = new int[0];
        public int[] UnlockBuildingStyles = new int[0];

        /// <summary>
        /// Field initializers give a fresh archive its starting suit ids.
        /// </summary>
        public long MaleSuitID = 5068821777150150641; // default
        public long FemaleSuitID = 5140633921900629444;

        public bool FirstSubsidy;

        public int SchoolLevel;

        public int firstDayInLevel;

        public bool ended;


        public int Term;

        /// <summary>
        /// Each obsolete song id field sits beside a MUV&lt;long&gt; field for the same song.
        /// </summary>
        [Obsolete]
        public long SchoolSongId;
        public MUV<long> SchoolSongMuv;
        [Obsolete]
        public long LessonStartSongId;
        public MUV<long> LessonStartSongMuv;
        [Obsolete]
        public long LessonEndSongId;
        public MUV<long> LessonEndSongMuv;
    }
}
