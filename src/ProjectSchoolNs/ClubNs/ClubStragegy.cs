/*
 * Data assets for club strategies: each ClubStrategy holds a localized name, two icons, an unlock
 * level and an array of positions. Each StrategyPosition gives one member slot its job index,
 * point and Y rotation.
 */
using System;
using ProjectSchoolNs.AssetNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace ProjectSchoolNs.ClubNs
{
    [I18nText]
    [CreateAssetMenu(menuName = "DataTable/Club/ClubStrategy")]
    public class ClubStrategy : ScriptableObject
    {
        [SerializeField] private I18nText nameI18n;
        [SerializeField] private Sprite miniIcon;
        [SerializeField] private Sprite previewIcon;
        [SerializeField] private int unlockLevel;
        [SerializeField] private StrategyPosition[] positions;

        public string Name => nameI18n.GetText();
        public Sprite Icon => miniIcon;
        public Sprite PreviewIcon => previewIcon;
        public int UnlockLevel => unlockLevel;
        public StrategyPosition[] Positions => positions;
    }

    [Serializable]
    public class StrategyPosition
    {
        /// <summary>
        /// This is an index into the club config's jobDefinitions array. It is read when a
        /// strategy's job counts are built, so it must be in range.
        /// </summary>
        public int jobIndex;
        public Vector3 point;
        public float RotY;
    }
}
