/*
 * Holds pending harvests for an organization and turns them into school-bag items when Collect is
 * called. Each add, remove or collect raises OnHarvestChanged once. If the list is null, it is
 * recreated or the call does nothing.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 收获部件
    /// </summary>
    [Serializable]
    public class HarvestWidget : OrganizationWidget
    {
        [NonSerialized]
        public List<Harvest> Harvests = new List<Harvest>();

        public event Action OnHarvestChanged;

        public void AddHarvest(Harvest harvest)
        {
            if (Harvests == null)
            {
                Harvests = new List<Harvest>();
            }

            Harvests.Add(harvest);
            OnHarvestChanged?.Invoke();
        }

        public void RemoveHarvest(Harvest harvest)
        {
            if (Harvests == null)
            {
                return;
            }

            // The event fires even when the harvest wasn't in the list.
            Harvests.Remove(harvest);
            OnHarvestChanged?.Invoke();
        }

        public void Collect()
        {
            if (Harvests == null)
            {
                return;
            }

            foreach (var cur in Harvests)
            {
                // Each harvest becomes a new game item at the origin, takes the harvest's dynamic
                // properties, and goes into the school bag.
                var instance =
                    Module<GameItemNs.GameItemModule>.Instance.CreateGameItem(cur.Item, UnityEngine.Vector3.zero, 0,
                        false);
                instance.DynamicProperty = cur.DynamicPorperty;
                Module<SchoolBagModule>.Instance.AddItem(instance, true);
            }

            // Cleared only after every item has been added, and then listeners are told once.
            Harvests.Clear();
            OnHarvestChanged?.Invoke();
        }
    }

    [Serializable]
    public class Harvest
    {
        public GameItemNs.GameItem Item;
        public Zennerix.Common.DynamicPorperty DynamicPorperty = new Zennerix.Common.DynamicPorperty();
    }
}
