/*
 * Abstract asset describing one producible product: display text, icon, rewards, list position and
 * an optional condition. Subclasses supply the runtime Product, the expected time and the
 * quantity. The virtual members default to no cost, the default tooltip prefab, no colour override
 * and a non-instant product.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using XNode;

namespace Zennerix.OrganizationSystem
{
    public abstract class ProductConfig : SerializedScriptableObject
    {
        public I18nText titleI18n;
        public Sprite icon;
        public I18nText descriptionI18n;
        public List<GameEvent> rewards = new List<GameEvent>();
        /// <summary>
        /// The x component picks the group in ProductSelectBox, indexing its ProductCandidateGroup
        /// children.
        /// </summary>
        [Tooltip("在选择列表中的位置, x是类型")]
        public Vector2Int position;
        public ConditionnGroup condition;
        public abstract Product CreateRuntimeProduct(Organization organization);
        public abstract float GetExpectedTime(Organization organization);
        public float totalProgress;

        public abstract int GetQuantity(Organization organization);
        /// <summary>
        /// Callers compare against default and treat it as no colour override.
        /// </summary>
        public virtual Color backgroundColor => default;

        public bool repeatable =true;

        public virtual string tipsKey => "ProductTips";

        public virtual bool isInstant => false;

        public virtual (ProductRequirement, string, string) CheckCost(Organization organization)
        {
            return (ProductRequirement.None, null, null);
        }

        public virtual IEnumerable<I_Effect> GetRewardsForDisplay(Organization organization)
        {
            // The GameEvent list is returned as I_Effect, which ProductTips turns into reward
            // items.
            return rewards;
        }

        public virtual void ExecuteInstant(ProducerModule producer)
        {
            // The base throws on every call.
            throw new System.Exception();
        }
    }

}
