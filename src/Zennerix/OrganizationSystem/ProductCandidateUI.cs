/*
 * One selectable entry in the product select box. SetData fills title, icon, colour and quantity,
 * and hooks the click that queues the product on the module. It also creates a hidden tooltip
 * child that stays alive for the entry's lifetime. CheckAvailable runs at setup and every tenth
 * frame. It hides locked entries, writes cost and condition text into the tooltip, and stores the
 * reasons and the available flag that the click handler reads.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zennerix.OrganizationSystem
{
    public class ProductCandidateUI : MonoBehaviour, I_Tipsable
    {
        public TextMeshProUGUI title;
        public Image icon;
        public GameObject Mask;
        public Button button;
        public TextMeshProUGUI quantityTMP;
        public GameObject quantityRoot;
        public UI_Shape background;
        
        [SerializeField] private bool isFinalSkill = false;

        private ProducerModule module;
        private ProductCandidate candidate;
        private ProductTips tips;

        bool I_Tipsable.Tipsable => true;

        public void SetData(ProducerModule module, ProductCandidate candidate)
        {
            this.module = module;
            this.candidate = candidate;
            
            title.text = candidate.product.titleI18n.GetText();
            icon.sprite = candidate.product.icon;

            if (background)
            {
                // A default colour from the config means no override, so the prefab's colour
                // stays.
                if (candidate.product.backgroundColor != default) background.color = candidate.product.backgroundColor;
            }

            if (quantityRoot)
            {
                var quantity = candidate.product.GetQuantity(module.organization);
                // A negative quantity hides the quantity display, though the number is still
                // written.
                quantityRoot.gameObject.SetActive(quantity >= 0);
                quantityTMP.text = quantity.ToString();
            }

            button.onClick.AddListener(() =>
            {
                // Re-checks first so the click uses current cost and condition rather than results
                // up to ten frames old.
                CheckAvailable();
                if (available) module.Add(candidate.product);
                else
                {
                    // When blocked, the condition reason and the cost reason each raise their own
                    // tip, both looked up as I18n keys.
                    if (conditionReason != null) Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText(conditionReason));
                    if (costReason != null) Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText(costReason));
                }
                EventSystem.current.SetSelectedGameObject(null);
            });
            tips = ObjectTable.GetUIDataInstanceComponment<ProductTips>(candidate.product.tipsKey,
                UILayer.MiddleUI, transform);

            tips.gameObject.SetActive(false);
            tips.SetData(module, candidate.product);
            
            CheckAvailable();
        }
        
        private string costReason;
        private string conditionReason;
        private bool available;
        
        private void CheckAvailable()
        {
            // Locked candidates are hidden and skip the rest, leaving the previous reasons and
            // available flag in place.
            gameObject.SetActive(candidate.unlock);
            if(!candidate.unlock)return;
            
            var (costRequirement, costText, costReason) =
                candidate.product.CheckCost(module.organization);
            tips.costTMP.text = costText;
            // Cost text turns red when the requirement includes the Exercise flag, green
            // otherwise.
            tips.costTMP.color = costRequirement.HasFlag(ProductRequirement.Exercise)
                ? Color.red
                : new Color32(50, 140, 70, 255);
            
            var isAcceptable = candidate.product.condition?.CheckCondition(module).Item1 ?? true;
            var conditionDescription = candidate.product.condition?.CheckCondition(module).Item2;
            var isConditionAcceptable = isAcceptable;
            tips.condictionTMP.text = conditionDescription;
            tips.condictionTMP.color = isAcceptable ? new Color32(50, 140, 70, 255) : Color.red;
            this.costReason = costReason;
            this.conditionReason = isAcceptable ? null : conditionDescription;
            // Available only when the condition passes (a missing condition counts as passing) and
            // the cost reports no requirement at all, so any other flag also blocks the entry.
            available = isConditionAcceptable && costRequirement == ProductRequirement.None;
            button.targetGraphic.gameObject.SetActive(available);

            if(Mask) Mask.SetActive(!available);

            // Instant products are hidden here unless the entry is marked isFinalSkill; this
            // overrides the active state set from unlock above.
            if (!isFinalSkill)
            {
                if (candidate.product.isInstant)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        GameObject I_Tipsable.GetTipsData()
        {
            // The tooltip is reused: shown here and hidden again in DestoryTipsData, not
            // destroyed.
            tips.gameObject.SetActive(true);
            return tips.gameObject;
        }

        void I_Tipsable.DestoryTipsData(GameObject destoryObject)
        {
            tips.gameObject.SetActive(false);
        }

        public void LateUpdate()
        {
            // Runs on frames 7, 17, 27 and so on, so availability follows the organization's state
            // with a lag of at most ten frames.
            if (Time.frameCount % 10 == 7)
            {
                CheckAvailable();
            }
        }
    }
}
