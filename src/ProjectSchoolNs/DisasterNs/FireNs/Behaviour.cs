/*
 * Turns the fire module on or off as a game event and, when turning it on, sets at most one
 * ground-level piece of furniture alight. It looks first by the configured furniture type, then
 * falls back to the first building in the building dictionary. FireModuleConfig is the asset that
 * holds the fire tuning values read by the fire code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using CharacterBehaviour;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.GameItemNs;

namespace ProjectSchoolNs.DisasterNs.FireNs
{
    [Serializable]
    public class EnableFireEvent : GameEvent
    {
        public bool enable;
        public FurnitureTypeSelectorV2 furnitureType;
        public float intensity;
        /// <summary>
        /// Sets the module's enabled flag first, so disabling never searches for furniture.
        /// </summary>
        public override void Invoke()
        {
            Module<DisasterModule>.Instance.FireModule.enabled = enable;
            if (enable)
            {
                var list = new List<FurnitureInstance>();
                // A type ID of zero or below means no type was chosen. Matches are then cut to
                // furniture whose pos.y is zero or less.
                if (furnitureType.FurnitureTypeID > 0)
                {
                    Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTypeAndPos(list, furnitureType, default);
                    list.RemoveAll(f => f.pos.y > 0);
                }

                // Fallback when no typed furniture was found. It returns without igniting anything
                // if that building occupies no cells.
                if (list.Count == 0 && Module<MapModule>.Instance.BuildingSubModule.buildingDic.Count > 0)
                {
                    var building = Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values.First();
                    if (building.occupyCount == 0) return;
                    // Searches from the building's occupied cell with the smallest y. It then
                    // keeps only ground-level furniture standing on one of that building's
                    // occupied cells.
                    Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByPos(
                        CollectionUtility.MinOne(building.Occupy, p => p.y),
                        list, null);
                    list.RemoveAll(f => f.pos.y > 0 || !building.Occupy.Contains(f.pos));
                }
                // Only the first remaining candidate is ignited, at this event's intensity.
                if (list.Count > 0)
                    Module<DisasterModule>.Instance.FireModule.AddFire(list[0], this.intensity, true, false, true);
            }
        }
    }
    [CreateAssetMenu(menuName = "DataTable/GamePlay/FireModuleConfig", fileName = "FireModuleConfig")]
    public class FireModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public float AlertsCoolDownTime = 10;
        /// <summary>
        /// 在一天中的什么时间段发生
        /// </summary>
        [Tooltip("在一天中的什么时间段发生")]
        public Vector2 happenTimeRange;
        /// <summary>
        /// Used by FireAgent.Update: HP lost per second is intensity times this value, so intensity
        /// 20 at 0.05 costs 1 HP per second.
        /// </summary>
        public float HpDamageMul = 0.05f;
        public TagSelector Tag;
        public CharacterBehaviourGroupV2 runBehaviopur;
        public CharacterBehaviourGroupV2 evacuationBehaviopur;
        public CharacterBehaviourGroupV2 outfireBehaviopur;
        public float AlertsRange;
        /// <summary>
        /// A fire spreads only when its intensity is strictly above this value. DiffusionRange is
        /// the furniture search radius for that spread.
        /// </summary>
        public double DiffusionIntensity = 10;
        public float DiffusionRange = 2;
        public float buildingDamageMul = 0.05f;
        public int maxSpreadCount = 100;
        public int maxInstantFireCount = 20;
        public float fireProofFireChance = 0.1f;
        public GameItem fireWreckage;
    }
}
