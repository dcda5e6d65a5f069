/*
 * UI element that shows one input key, either as text or as an icon sprite, with optional content
 * text next to it. The SetData and SetContent overloads each switch on the children for one mode
 * and switch off the others, so the element never shows the key text and the icon at the same
 * time. SetInputAction chooses the mode for an action from FocusManager's
 * InputActionDisplayConfigMap: a sprite for the whole action, otherwise a sprite for the first
 * matching binding path, otherwise the joined display strings of the matching bindings. Every
 * serialized reference is null-checked, so a prefab may leave parts out.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    public abstract class KeyDisplayElementBase : MonoBehaviour
    {
        [SerializeField] private Image keyIconImg;
        [SerializeField] private TMP_Text keyTxt;
        [SerializeField] private GameObject keyTextGO;
        [SerializeField] private GameObject keyGO;
        [SerializeField] private Image progressImg;
        [SerializeField] private TMP_Text contentTxt;
        [SerializeField] private CanvasGroup interactableCanvasGroup;
        
        /// <summary>
        /// Set from outside; the element does not read it in the code here.
        /// </summary>
        public KeyDisplayType KeyDisplayType { get; set; }
        public Image KeyIconImg => keyIconImg;
        public TMP_Text KeyTxt => keyTxt;
        public GameObject KeyTextGO => keyTextGO;
        public GameObject KeyGO => keyGO;
        public Image ProgressImg => progressImg;
        public TMP_Text ContentTxt => contentTxt;
        /// <summary>
        /// Writes Image.fillAmount, which Unity clamps to 0 to 1; nothing happens when no progress
        /// image is assigned.
        /// </summary>
        public void SetProgress(float progress)
        {
            if(progressImg)
            {
                progressImg.fillAmount = progress;
            }
        }
        
        /// <summary>
        /// Text mode with content: the icon is hidden and the key text is shown, even when the key
        /// string is empty.
        /// </summary>
        public void SetData(ActionBind ab, string key, string content)
        {
            if (keyIconImg)
            {
                keyIconImg.gameObject.SetActive(false);
            }

            if (keyTxt)
            {
                keyTxt.text = key;
                keyTxt.gameObject.SetActive(true);
                if (keyTextGO)
                {
                    keyTextGO.gameObject.SetActive(true);
                }
            }

            if (contentTxt)
            {
                contentTxt.text = content;
                // Content text is shown only when the string is non-empty, so the same call can
                // clear it.
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
        }
        
        /// <summary>
        /// Text mode without content: the content text is hidden, whatever it held before.
        /// </summary>
        public void SetData(ActionBind ab, string key)
        {
            if (keyIconImg)
            {
                keyIconImg.gameObject.SetActive(false);
            }

            if (contentTxt)
            {
                contentTxt.gameObject.SetActive(false);
            }

            if (keyTxt)
            {
                keyTxt.text = key;
                keyTxt.gameObject.SetActive(true);
                if (keyTextGO)
                {
                    keyTextGO.gameObject.SetActive(true);
                }
            }
        }
        
        /// <summary>
        /// Content-only mode: both the icon and the key text are hidden.
        /// </summary>
        public void SetContent(ActionBind ab, string content)
        {
            if (keyIconImg)
            {
                keyIconImg.gameObject.SetActive(false);
            }

            if (keyTxt)
            {
                keyTxt.gameObject.SetActive(false);
            }

            if (keyTextGO)
            {
                keyTextGO.gameObject.SetActive(false);
            }

            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
        }
        
        /// <summary>
        /// Icon mode: the key text is hidden, and the icon object stays hidden when the sprite is
        /// null because the Unity object converts to false.
        /// </summary>
        public virtual void SetData(ActionBind ab, Sprite icon, string content)
        {
            if (keyTxt)
            {
                keyTxt.gameObject.SetActive(false);
            }

            if (keyTextGO)
            {
                keyTextGO.gameObject.SetActive(false);
            }

            if (keyIconImg)
            {
                keyIconImg.sprite = icon;
                keyIconImg.gameObject.SetActive(icon);
            }

            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
        }
        
        /// <summary>
        /// Icon mode without content text.
        /// </summary>
        public void SetData(ActionBind ab, Sprite icon)
        {
            if (keyTxt)
            {
                keyTxt.gameObject.SetActive(false);
            }
            
            if (keyTextGO)
            {
                keyTextGO.gameObject.SetActive(false);
            }
            
            if (contentTxt)
            {
                contentTxt.gameObject.SetActive(false);
            }
            
            if (keyIconImg)
            {
                keyIconImg.sprite = icon;
                keyIconImg.gameObject.SetActive(icon);
            }
        }

        /// <summary>
        /// Only the CanvasGroup's interactable flag changes; alpha and blocksRaycasts stay as they
        /// are.
        /// </summary>
        public void SetInteractableState(bool isInteractable)
        {
            if (interactableCanvasGroup)
            {
                interactableCanvasGroup.interactable = isInteractable;
            }
        }

        /// <summary>
        /// The action-level sprite is checked first and wins over any binding-level display.
        /// </summary>
        public virtual void SetInputAction(ActionBind ab, InputAction inputAction, string content)
        {
            // The binding mask comes from FocusManager, so only bindings for the current device
            // and control scheme count.
            var mask = FocusManager.Instance.InputBindingMask;
            if (FocusManager.Instance.InputActionDisplayConfigMap.TryGetInputActionDisplayItem(inputAction,
                    out var displayItem))
            {
                SetData(ab, displayItem.Sprite, content);
            }
            else
            {
                string keyText = string.Empty;
                for (int i = 0; i < inputAction.bindings.Count; i++)
                {
                    // Part bindings of a composite are skipped; the composite's own entry stays,
                    // and its display string covers the parts.
                    if (inputAction.bindings[i].isPartOfComposite)
                    {
                        continue;
                    }
                    if (mask.Matches(inputAction.bindings[i]))
                    {
                        // A runtime override path is used when one is set, so a rebound key looks
                        // up the sprite for its new control.
                        var overridePath = string.IsNullOrEmpty(inputAction.bindings[i].overridePath) ? inputAction.bindings[i].path : inputAction.bindings[i].overridePath;
                        if (FocusManager.Instance.InputActionDisplayConfigMap
                            .TryGetInputControlPathDisplayItem(overridePath, out var controlPathDisplayItem))
                        {
                            SetData(ab, controlPathDisplayItem.Sprite, content);
                            // The first matching binding with a sprite ends the search, and any
                            // text gathered from earlier bindings is dropped.
                            return;
                        }
                        else
                        {
                            var bindingDisplayString = inputAction.GetBindingDisplayString(i,
                                InputBinding.DisplayStringOptions.DontIncludeInteractions);
                            if (keyText != "")
                            {
                                // Matching bindings without a sprite are joined with " | "; two
                                // matches displaying as "Space" and "Enter" give "Space | Enter".
                                keyText = $"{keyText} | {bindingDisplayString}";
                            }
                            else
                            {
                                keyText = bindingDisplayString;
                            }
                        }
                    }
                }
                // If no binding matches, keyText is still empty, so the key text is shown blank.
                SetData(ab, keyText, content);
            }
        }
    }
}
