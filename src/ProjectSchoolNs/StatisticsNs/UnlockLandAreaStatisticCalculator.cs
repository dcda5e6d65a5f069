/*
 * Counts land purchases from the map land sub-module, either of any land or only of the land whose
 * index equals landIndex.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class UnlockLandAreaStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// Defaults to true, so landIndex is ignored until this is cleared.
        /// </summary>
        [SerializeField]
        private bool anyLandArea = true;
        [SerializeField]
        private int landIndex;
        protected override void OnSetup()
        {
            Module<MapModule>.Instance.MaplandSubModule.OnBuyLand += OnBuyLand;
        }

        protected override void OnShutdown()
        {
            Module<MapModule>.Instance.MaplandSubModule.OnBuyLand -= OnBuyLand;
        }

        private void OnBuyLand(LandInstance obj)
        {
            // A null purchase is skipped in both modes.
            if(obj == null) return;
            if(anyLandArea)
            {
                AddOne();
            }
            else
            {
                // e.g. landIndex 4 counts only a purchase of the land with index 4.
                if(obj.index == landIndex)
                {
                    AddOne();
                }
            }
        }
    }
}
