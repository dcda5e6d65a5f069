/*
 * Popup listing a producer's candidates. SetData sets the title and shows the empty block when
 * there are no candidates. It clears and retitles any ProductCandidateGroup found under the
 * container and creates one ProductCandidateUI per candidate, in its group or directly in the
 * container. Groups left without children are hidden. While enabled, Update closes the panel on a
 * left click outside both its click area and the widget's current button.
 */
using FrameworkNs;
using Helpers2;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.OrganizationSystem
{
    public class ProductSelectBox : UIPanelBase
    {
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private GameObject emptyBlock;
        [SerializeField] private RectTransform container;
        [SerializeField] private RectTransform clickArea;

        private ProductCandidateUI[] candidates;

        private ProducerWidget widget;
        public void SetData(ProducerModule module,ProducerWidget widget)
        {
            this.widget = widget;
            title.text = module.selectBoxTitle.GetText();

            var availableCandidates = module.candidates?.Length > 0;
            emptyBlock.SetActive(!availableCandidates);

            if (!availableCandidates) return;
            
            candidates = new ProductCandidateUI[module.candidates.Length];
            
            var groups = container.GetComponentsInChildren<ProductCandidateGroup>();
            if (groups?.Length > 0)
            {
                var i = 0;
                foreach (var group in groups)
                {
                    group.container.DestroyAllChild();
                    // Groups are titled from module.typeTitles in the order
                    // GetComponentsInChildren returns them, so that list needs at least as many
                    // entries as there are groups.
                    group.title.text = module.typeTitles[i].GetText();
                    i++;
                }
            }
            
            var index = 0;
            foreach (var candidate in module.candidates)
            {
                // With groups present, candidate.product.position.x is the group index; for
                // example, x = 1 sends the entry to the second group found.
                var parent = groups?.Length > 0 ? groups[candidate.product.position.x].container : container;
                var newUI = ObjectTable.GetUIDataInstanceComponment<ProductCandidateUI>("", UILayer.MiddleUI, parent);
                newUI.SetData(module, candidate);

                // candidates keeps the entries in the module's candidate order.
                candidates[index] = newUI;
                
                index++;
            }

            if (groups?.Length > 0)
            {
                foreach (var group in groups)
                {
                    group.gameObject.SetActive(group.container.childCount>0);
                }
            }
        }

        void Update()
        {
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                // Clicks on the widget's current button are left to its own ClickProductArea
                // handler, which closes the box itself.
                if (!clickArea.OverlapPoint(Module<InputModule>.Instance.MousePosition)
                    && !widget.currentButton.rectTransform().OverlapPoint(
                        Module<InputModule>.Instance.MousePosition))
                {
                    DestoryPanel();
                    return;
                }
            }
        }

        public void Enable()
        {
            // Disabling the component stops Update, so clicks outside no longer close the panel
            // until Enable is called.
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }
    }
}
