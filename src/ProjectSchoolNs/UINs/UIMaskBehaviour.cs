/*
 * Keeps one mask object drawn directly beneath the most recently added live panel in a list of
 * masked panels. AddMaskPanel appends a panel and targets it. RemoveMaskPanel drops a panel and
 * retargets the new last entry, or hides the mask when none remain. SetToMaskPanel moves the mask
 * into the target's parent just before the target, and Update repeats that placement whenever
 * sibling order shifts. The mask is created lazily from a prefab and recreated if it was
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UIMaskBehaviour : MonoBehaviour
    {
        [SerializeField]
        private RectTransform parent;
        
        [SerializeField]
        private RectTransform maskTransformPrefab;

        /// <summary>
        /// Added to the mask instance so OnDestroy sets a flag that the owner checks along with
        /// null before reusing it.
        /// </summary>
        private class MaskInstance : MonoBehaviour
        {
            public bool IsDestroy;
            public RectTransform Transform;

            private void OnDestroy()
            {
                IsDestroy = true;
            }
        }

        private MaskInstance maskInstance;
        private Transform maskTarget;
        private List<Transform> maskPanels = new();

        public void AddMaskPanel(Transform needMaskPanel)
        {
            // The !this check stops work when this behaviour itself was destroyed but is still
            // referenced.
            if (!this) return;
            
            if (!needMaskPanel) return;

            var hasFound = false;
            // Scans from the end so RemoveAt does not skip entries, pruning destroyed transforms
            // while looking for a duplicate; a duplicate is not moved to the top.
            for (var i = maskPanels.Count - 1; i >= 0; i--)
            {
                if (!hasFound && maskPanels[i] == needMaskPanel)
                {
                    hasFound = true;
                }

                if (maskPanels[i] == null)
                {
                    maskPanels.RemoveAt(i);
                }
            }

            if (hasFound)
            {
                return;
            }
            
            maskPanels.Add(needMaskPanel);
            SetToMaskPanel(needMaskPanel);
        }

        public void RemoveMaskPanel(Transform needMaskPanel)
        {
            if (!this) return;
            
            // Removes the first occurrence and prunes destroyed entries, then targets the last
            // survivor or hides the mask.
            maskPanels.Remove(needMaskPanel);
            for (var i = maskPanels.Count - 1; i >= 0; i--)
            {
                if (maskPanels[i] == null)
                {
                    maskPanels.RemoveAt(i);
                }
            }
            
            if (maskPanels.Count <= 0)
            {
                ResetMask();
                return;
            }

            var top = maskPanels[^1];
            SetToMaskPanel(top);
        }
        
        public void ResetState()
        {
            maskPanels.Clear();
            ResetMask();
        }

        private void SetToMaskPanel(Transform maskPanel)
        {
            // The target is cleared first, so Update stops tracking if the method returns early.
            maskTarget = null;
            if (!this) return;
            
            if (maskInstance == null || maskInstance.IsDestroy)
            {
                var inst = Instantiate(maskTransformPrefab, parent);
                maskInstance = inst.gameObject.AddComponent<MaskInstance>();
                maskInstance.Transform = inst;
            }
            maskInstance.Transform.gameObject.SetActive(true);

            var maskParent = maskPanel.parent;
            if (maskInstance.Transform.parent != maskParent)
            {
                maskInstance.Transform.SetParent(maskParent);
            }
            // Zero-to-one anchors with zero offsets and size stretch the mask over its new parent.
            maskInstance.Transform.anchorMin = new Vector2(0, 0);
            maskInstance.Transform.anchorMax = new Vector2(1, 1);
            maskInstance.Transform.anchoredPosition = Vector2.zero;
            maskInstance.Transform.sizeDelta = Vector2.zero;
            maskInstance.Transform.localScale = Vector3.one;
            
            // Counts the siblings before the panel, skipping the mask itself. With children [A,
            // Mask, B, Panel], A gives 1, Mask is skipped, B gives 2, and the loop stops at Panel;
            // SetSiblingIndex(2) then yields [A, B, Mask, Panel].
            var siblingIndex = 0;
            var childCount = maskParent.childCount;
            for (var i = 0; i < childCount; i++)
            {
                var child = maskParent.GetChild(i);
                if (child == maskInstance.Transform)
                {
                    continue;
                }

                if (child == maskPanel)
                {
                    break;
                }

                siblingIndex++;
            }
            maskInstance.Transform.SetSiblingIndex(Mathf.Max(siblingIndex, 0));
            maskTarget = maskPanel.transform;
        }

        /// <summary>
        /// Hides the mask back under its original parent with default stretch layout; the instance
        /// is kept for reuse.
        /// </summary>
        private void ResetMask()
        {
            maskTarget = null;
            if (!this) return;
            
            if (maskInstance == null || maskInstance.IsDestroy)
            {
                return;
            }

            maskInstance.Transform.SetParent(parent);
            maskInstance.Transform.gameObject.SetActive(false);
            maskInstance.Transform.anchorMin = new Vector2(0, 0);
            maskInstance.Transform.anchorMax = new Vector2(1, 1);
            maskInstance.Transform.anchoredPosition = Vector2.zero;
            maskInstance.Transform.sizeDelta = Vector2.zero;
            maskInstance.Transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Runs each frame but does nothing without panels, a mask or a target, or when the target
        /// has moved to another parent.
        /// </summary>
        private void Update()
        {
            if (maskPanels.Count <= 0)
            {
                return;
            }
            
            if (maskInstance == null)
            {
                return;
            }

            if (maskTarget == null)
            {
                return;
            }

            if (maskInstance.transform.parent != maskTarget.transform.parent)
            {
                return;
            }

            var maskSiblingIndex = maskInstance.transform.GetSiblingIndex();
            var maskTargetSiblingIndex = maskTarget.GetSiblingIndex();
            // The mask is already directly below its target, so no move is needed.
            if (maskSiblingIndex + 1 == maskTargetSiblingIndex)
            {
                return;
            }
            
            // Same sibling count as in SetToMaskPanel, restoring the mask just before the target
            // after other siblings were reordered.
            var siblingIndex = 0;
            var maskParent = maskTarget.parent;
            var childCount = maskParent.childCount;
            for (var i = 0; i < childCount; i++)
            {
                var child = maskParent.GetChild(i);
                if (child == maskInstance.Transform)
                {
                    continue;
                }

                if (child == maskTarget)
                {
                    break;
                }

                siblingIndex++;
            }
            maskInstance.Transform.SetSiblingIndex(Mathf.Max(siblingIndex, 0));
        }
    }
}
