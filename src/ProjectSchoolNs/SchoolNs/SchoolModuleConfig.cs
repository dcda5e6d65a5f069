/*
 * Asset-menu configuration for the school: maximum level, loop settings, starting furniture and
 * items, unlockable furniture, the absence time and the school song event.
 */
using FrameworkNs.ConfigNs;
using Zennerix.GameItemSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using FMODUnity;
using UnityEngine.Serialization;
namespace ProjectSchoolNs.SchoolNs
{
    /// <summary>
    /// 学校配置表。
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/GamePlay/SchoolModuleConfig",
        fileName = "SchoolModuleConfig")]

    public class SchoolModuleConfig : SerializedScriptableObject, IConfig
    {
        public int MaxSchoolLv;

        /// <summary>
        /// Keeps values that were saved under the old field name schoolconfig when the asset is
        /// loaded.
        /// </summary>
        [FormerlySerializedAs("schoolconfig")]
        public SchoolLoopConfig SchoolLoopConfig;

        public FurnitureIdGroup[] initialFurnitureIds;


        public List<PlaceableBase> unlockFurniture;

        public List<GameItemGroup> initialGameItem;

        public GameDayTimePoint AbsenceTime;

        [EventRef]
        public string SchoolSong;
    }
}
