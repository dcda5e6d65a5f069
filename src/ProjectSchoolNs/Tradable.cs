/*
 * Base for one entry in a trade with a friendly school. It holds the computed value, the relation
 * needed, the tradability flag, which side offers the entry, and the partner school. Subclasses
 * supply display data, the sort key and the Calculate and Deal steps, reading thresholds and
 * multipliers from the open OtherSchoolShopPanel.
 */
using System;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public abstract class Tradable
    {
        public float Value;
        public float RelationNeed;
        public Action onRightClick;
        public Action onLiftClick;
        public bool tradable;
        /// <summary>
        /// True for the school's own offering and false for the partner's, as the sign handling in
        /// the Deal implementations shows.
        /// </summary>
        public bool self;
        public bool isTradItem;
        public FriendlySchoolInstance target;

        public abstract int subOrder { get; }
        public abstract BlockUIType uiType { get; }
        public abstract BlockGroupType groupType { get; }
        public abstract string getName { get; }
        public abstract Sprite getIcon { get; }
        public abstract int getCount { get; }

        public abstract void Deal();
        public abstract void CalculateTradable();
        public abstract void CalculateValue();

        /// <summary>
        /// Sorts by group first, then by subOrder within the group; group 2 with subOrder 35 gives
        /// 20035, which keeps groups apart as long as subOrder stays under 10000.
        /// </summary>
        public int Order => (int)groupType * 10000 + subOrder;

        public OtherSchoolShopPanel panel => OtherSchoolShopPanel.instance;

        public Tradable(bool self, FriendlySchoolInstance target)
        {
            this.self = self;
            this.target = target;
        }
    }
}
