/*
 * One slot in a producer widget's row: either the item in production (index -1) or queue position
 * index. SetData shows the product's icon and colour or, when empty, shows the number text and
 * restarts the tween from its start. Right-click removes the queued product at this index, while
 * left-click and hover are forwarded to the widget's ProgramButton. Tooltips are built fresh on
 * each hover and destroyed afterwards.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace Zennerix.OrganizationSystem
{
    public class ProductInQueueUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, I_Tipsable
    {
        public Image icon;
        public Image bgcolor;

        public Button button;
        public TextMeshProUGUI numberText;

        public TweenPlayer tween;

        public Image background;

        private ProducerWidget widget;
        private int index;
        private Product product;
        private Color defaultBackgroundColor;
        private ProductTips tips;

        public void Init(ProducerWidget widget, int index)
        {
            this.widget = widget;
            this.index = index;

            // The Button component is removed; clicks arrive through IPointerClickHandler instead.
            Destroy(button);
            icon.gameObject.SetActive(true);
            // Captured once so a slot can return to the prefab colour after showing a product with
            // its own colour.
            defaultBackgroundColor = background.color;
        }

        public void SetData(Product product)
        {
            this.product = product;
            
            var available = product != null;

            if (!available)
            {
                // Empty slots rewind the tween to time 0 and play it forward.
                tween.normalizedTime = 0;
                tween.SetForwardDirectionAndEnabled();
            }

            icon.sprite = product?.config.icon;
            bgcolor.gameObject.SetActive(available);
            icon.gameObject.SetActive(available);
            numberText.enabled = !available;
            
            var backgroundColor = product?.config.backgroundColor ?? default;
            // Example: an empty slot or a product with no background colour yields default here,
            // so the stored default colour is put back.
            if (backgroundColor != default)
            {
                background.color = backgroundColor;
                return;
            }
            
            background.color = defaultBackgroundColor;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // On the in-production slot the index passed is -1.
                if (product != null) widget.module.Remove(index);
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                widget.ProgramButton.onClick?.Invoke();
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            widget.ProgramButton.OnPointerEnter(eventData);
        }

        bool I_Tipsable.Tipsable => product != null;
            
        GameObject I_Tipsable.GetTipsData()
        {
            var tooltip = ObjectTable.GetUIDataInstanceComponment<ProductTips>(product.config.tipsKey, UILayer.MiddleUI, transform);
            tooltip.SetData(widget.module, product.config);
            // Passing true makes the cost text red regardless of requirement.
            tooltip.CheckCondition(true);

            return tooltip.gameObject;
        }

        void I_Tipsable.DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}
