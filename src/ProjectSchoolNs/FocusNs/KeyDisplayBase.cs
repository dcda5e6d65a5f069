/*
 * Base class for a panel of key hints that shows its container only while it has something to
 * display. RefreshDisplay is the central step: it recycles the current elements, lets the subclass
 * refill keyDisplayElements and privateKeyDisplayElements in OnRefreshDisplay, drops destroyed
 * entries, and then calls Enable or Disable. Enable and Disable are guarded by isEnabled, so the
 * OnDisplayEnable and OnDisplayDisable hooks fire only when the state actually changes. When a
 * containerTween is assigned it plays forward or backward; otherwise the container GameObject is
 * simply toggled.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.InputNs.ActionBindNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using Debug = UnityEngine.Debug;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    public abstract class KeyDisplayBase : MonoBehaviour
    {
        [SerializeField] protected RectTransform parent;
        [SerializeField] protected GameObject container;
        [SerializeField] protected TweenPlayer containerTween;
        /// <summary>
        /// Elements that the subclass adds during OnRefreshDisplay; on each refresh they are passed
        /// to KeyDisplayElementUtil.Recycle and then reparented under parent.
        /// </summary>
        protected List<KeyDisplayElementBase> keyDisplayElements = new List<KeyDisplayElementBase>();
        /// <summary>
        /// Objects the subclass owns itself; RefreshDisplay and Disable only deactivate them and do
        /// not recycle them.
        /// </summary>
        protected List<GameObject> privateKeyDisplayElements = new List<GameObject>();
        
        protected bool isEnabled = false;

        public bool IsEnabled => isEnabled;
        
        protected abstract void OnRefreshDisplay();

        /// <summary>
        /// Unless the panel is already enabled, the container is first reset to its hidden state,
        /// either through the tween or by deactivating it, and private objects are hidden.
        /// RefreshDisplay then decides whether to show it.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (this.isEnabled)
            {
                return;
            }
            
            if (this.containerTween)
            {
                this.containerTween.SetBackDirectionAndEnabled();
                this.containerTween.normalizedTime = 1f;
            }
            else if(this.container)
            {
                this.container.SetActive(false);
            }

            foreach (var go in privateKeyDisplayElements)
            {
                if (go)
                {
                    go.SetActive(false);
                }
            }
            RefreshDisplay();
        }
        
        /// <summary>
        /// Does nothing if the panel is already enabled, so OnDisplayEnable runs once per
        /// hide-to-show change.
        /// </summary>
        public void Enable()
        {
            if (this.isEnabled)
            {
                return;
            }
            this.isEnabled = true;
            
            if (this.containerTween)
            {
                this.containerTween.SetForwardDirectionAndEnabled();
            }
            else if(this.container)
            {
                this.container.SetActive(true);
            }

            OnDisplayEnable();
        }

        /// <summary>
        /// Disable hides private objects but leaves them in the list; only RefreshDisplay clears
        /// that list.
        /// </summary>
        public void Disable()
        {
            if (!this.isEnabled)
            {
                return;
            }
            this.isEnabled = false;
            KeyDisplayElementUtil.Recycle(this.keyDisplayElements);
            foreach (var go in privateKeyDisplayElements)
            {
                if (go)
                {
                    go.gameObject.SetActive(false);
                }
            }
            OnDisplayDisable();
            
            //get the containerTween stop twenning and play backward twenning.
            if (this.containerTween)
            {
                this.containerTween.SetBackDirectionAndEnabled();
            }
            else if(this.container)
            {
                this.container.SetActive(false);
            }
        }

        public void RefreshDisplay()
        {
            KeyDisplayElementUtil.Recycle(this.keyDisplayElements);
            foreach (var go in privateKeyDisplayElements)
            {
                if (go)
                {
                    go.SetActive(false);
                }
            }
            privateKeyDisplayElements.Clear();
            // An exception from the subclass is logged, and the refresh still finishes with
            // whatever elements were added before the exception.
            try
            {
                OnRefreshDisplay();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Removes destroyed elements in place, and i-- keeps the following entry from being
            // skipped after a removal.
            for (int i = 0; i < keyDisplayElements.Count; i++)
            {
                if (!keyDisplayElements[i])
                {
                    keyDisplayElements.RemoveAt(i);
                    i--;
                }
            }
            
            // If either list has entries the panel is shown; for example, two elements with one
            // destroyed leaves a count of 1, so Enable runs.
            if (keyDisplayElements.Count > 0 || privateKeyDisplayElements.Count > 0)
            {
                // Enable runs before the elements are reparented, so OnDisplayEnable sees them
                // still under their old parent.
                Enable();
                foreach (var keyDisplayElement in keyDisplayElements)
                {
                    // With worldPositionStays set to false the element keeps its local layout
                    // values, and the scale is reset in case a pooled element was scaled.
                    keyDisplayElement.transform.SetParent(this.parent,false);
                    keyDisplayElement.transform.localScale = Vector3.one;
                }

                foreach (var go in privateKeyDisplayElements)
                {
                    if (go)
                    {
                        go.SetActive(true);
                    }
                }

                // The layout is rebuilt at once so the newly parented elements are sized and
                // placed in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
            }
            else
            {
                Disable();
            }
        }

        protected virtual void OnDisplayEnable()
        {
        }
        
        protected virtual void OnDisplayDisable()
        {
        }
    }
}
