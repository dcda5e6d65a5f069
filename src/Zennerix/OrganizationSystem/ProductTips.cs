/*
 * Tooltip for a product config. SetData fills title, description, icon, optional background
 * colour, the expected time and one reward item per displayed reward. CheckCondition, called
 * separately after SetData, fills and colours the cost and condition lines from the stored module
 * and config.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.OrganizationSystem
{
    public class ProductTips : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public Image icon;
        public TextMeshProUGUI costTMP;
        public TextMeshProUGUI condictionTMP;
        public TextMeshProUGUI expectedTime;
        public RectTransform rewardContainer;
        public UI_Shape background;
        protected ProductConfig product { get; private set; }
        private ProducerModule module;

        public virtual void SetData(ProducerModule module, ProductConfig product)
        {
            this.module = module;
            this.product = product;

            title.text = product.titleI18n.GetText();
            description.text = product.descriptionI18n.GetText();
            icon.sprite = product.icon;

            // A default colour from the config means no override, so the prefab colour stays.
            if (product.backgroundColor != default && background)
            {
                background.color = product.backgroundColor;
            }

            // The expected time is truncated to an int, so 12.9 shows as 12.
            expectedTime.text = Framework.I18nMgr.GetFormartText("key社团活动预计时间",
                "预计：{0}分钟", (int)(product.GetExpectedTime(module.organization)));

            var rewards = product.GetRewardsForDisplay(module.organization);
            // With no rewards the container is hidden rather than left empty.
            if (rewards.Any())
            {
                foreach(I_Effect reward in rewards)
                {
                    reward.CreateUIItem(rewardContainer, "CommonRewardBlock");
                }
            }
            else
            {
                rewardContainer.gameObject.SetActive(false);
            }

        }

        public virtual void CheckCondition(bool noShowCost)
        {
            var (costRequirement, costText, costReason) =
                product.CheckCost(module.organization);
            costTMP.text = costText;
            // Green (50, 140, 70) means the cost is fine. Red shows when the requirement includes
            // Exercise or when noShowCost is true, which queue-slot tooltips pass.
            costTMP.color = costRequirement.HasFlag(ProductRequirement.Exercise) || noShowCost
                ? Color.red
                : new Color32(50, 140, 70, 255);
            
            // A missing condition counts as met and leaves the condition text empty.
            var isAcceptable = product.condition?.CheckCondition(module).Item1 ?? true;
            var conditionDescription = product.condition?.CheckCondition(module).Item2;
            condictionTMP.text = conditionDescription;
            condictionTMP.color = isAcceptable ? new Color32(50, 140, 70, 255) : Color.red;
        }
    }
}
