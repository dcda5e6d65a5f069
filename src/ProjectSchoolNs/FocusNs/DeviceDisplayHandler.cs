/*
 * Changes UI presentation whenever the focus manager reports a change of input device. While
 * enabled, DeviceDisplayHandler subscribes to FocusManager's device-change notification, reads the
 * current InputDeviceType and passes it to every configured IDisplayHandle in array order. A
 * handle either toggles two groups of game objects by a device mask, picks a sprite by device and
 * optional platform, or runs the IPropertySetter entries tied to that exact device. Most setters
 * write only the values whose Optional is enabled and leave the rest as the component already has
 * them.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    public class DeviceDisplayHandler : MonoBehaviour
    {
        /// <summary>
        /// Serialized by reference so one array can mix the concrete handle classes below; handles
        /// run in array order, so a later handle that writes the same target overrides an earlier
        /// one.
        /// </summary>
        [SerializeReference, I18nText]
        private IDisplayHandle[] displayHandles;

        void OnEnable()
        {
            FocusManager.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
            // Runs the handler once right after subscribing, so the display matches the device
            // that is current at enable time instead of waiting for the next change event.
            OnFocusDeviceChanged();
        }

        void OnDisable()
        {
            // Mirrors the subscription in OnEnable, so a disabled component stops reacting to
            // device changes.
            FocusManager.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
        }

        private void OnFocusDeviceChanged()
        {
            var inputDeviceType = FocusManager.Instance.InputDeviceType;
            // With no handles configured the call does nothing; the device type read above goes
            // unused.
            if (displayHandles == null) return;
            foreach (var displayHandle in displayHandles)
            {
                displayHandle.Handle(inputDeviceType);
            }
        }

        [I18nText]
        public interface IDisplayHandle
        {
            void Handle(InputDeviceType inputDeviceType);
        }

        /// <summary>
        /// Shows one group of objects and hides the other, depending on whether the current device
        /// is covered by inputDeviceMask.
        /// </summary>
        [Serializable]
        class GameObjectDisplayHandle : IDisplayHandle
        {
            [SerializeField]
            private InputDeviceMask inputDeviceMask;

            [SerializeField]
            private GameObject[] visibles;

            [SerializeField]
            private GameObject[] unvisibles;

            public void Handle(InputDeviceType inputDeviceType)
            {
                // The device is turned into a bit mask and ANDed with the configured mask, and any
                // shared bit counts as a match; if the mask includes the current device's bit the
                // result is nonzero, so visibles are activated and unvisibles deactivated,
                // otherwise the reverse.
                var visible = (inputDeviceType.ToMask() & inputDeviceMask) != 0;
                if (visibles.IsNotNullOrEmpty())
                {
                    for (int i = 0; i < visibles.Length; i++)
                    {
                        // Unity's bool conversion on objects skips unassigned or destroyed
                        // entries, so gaps in the array are tolerated.
                        if (visibles[i])
                        {
                            visibles[i].SetActive(visible);
                        }
                    }
                }

                if (unvisibles.IsNotNullOrEmpty())
                {
                    for (int i = 0; i < unvisibles.Length; i++)
                    {
                        if (unvisibles[i])
                        {
                            unvisibles[i].SetActive(!visible);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the sprite for an Image from a device-keyed list, falling back to defaultSprite.
        /// </summary>
        [Serializable]
        class SpriteDisplayHandle : IDisplayHandle
        {
            [SerializeField]
            private Image image;

            [SerializeField]
            private Sprite defaultSprite;

            [SerializeField]
            private Item[] items;

            public void Handle(InputDeviceType inputDeviceType)
            {
                // Without an assigned Image there is nothing to update.
                if (!image) return;
                // defaultSprite is also the result when items is null or no item matches, so a
                // null default clears the image.
                var sprite = defaultSprite;
                if (items != null)
                {
                    // There is no break, so when several items match, the last matching one in the
                    // array wins; a platform-specific item should come after a general one for the
                    // same device.
                    foreach (var item in items)
                    {
                        if (item.InputDeviceType == inputDeviceType)
                        {
                            // An item whose RuntimePlatform is disabled matches on any platform;
                            // an enabled one matches only when Application.platform equals its
                            // value.
                            if (!item.RuntimePlatform.Enable || item.RuntimePlatform.Value == Application.platform)
                            {
                                sprite = item.Sprite;
                            }
                        }
                    }
                }

                image.sprite = sprite;
            }

            [Serializable]
            struct Item
            {
                public InputDeviceType InputDeviceType;
                public Optional<RuntimePlatform> RuntimePlatform;
                public Sprite Sprite;
            }
        }

        /// <summary>
        /// Applies the setters of every item whose device equals the current one, in array order.
        /// Items for other devices are not reverted, so each device needs its own items to restore
        /// the values it expects.
        /// </summary>
        [Serializable]
        class PropertyDisplayHandle : IDisplayHandle
        {
            [SerializeField, I18nText]
            private Item[] items;

            public void Handle(InputDeviceType inputDeviceType)
            {
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        if (item.InputDeviceType == inputDeviceType)
                        {
                            item.PropertySetter.Apply();
                        }
                    }
                }
            }

            [Serializable]
            struct Item
            {
                public InputDeviceType InputDeviceType;

                [SerializeReference, I18nText]
                public IPropertySetter PropertySetter;
            }
        }

        /// <summary>
        /// The default implementation routes SimpleConditionHandler.IAction.Do to Apply, so each
        /// setter only implements Apply and can also run wherever an IAction is accepted.
        /// </summary>
        [I18nText]
        public interface IPropertySetter : SimpleConditionHandler.IAction
        {
            void Apply();

            void SimpleConditionHandler.IAction.Do()
            {
                Apply();
            }
        }

        /// <summary>
        /// Writes the enabled RectTransform values. offsetMin, offsetMax, sizeDelta and
        /// anchoredPosition all act on the same underlying rect, so where enabled values overlap,
        /// the later write in this order decides the result.
        /// </summary>
        [Serializable]
        class RectTransformPropertySetter : IPropertySetter
        {
            [SerializeField]
            private RectTransform component;

            [SerializeField]
            private Optional<Vector2> offsetMin;

            [SerializeField]
            private Optional<Vector2> offsetMax;

            [SerializeField]
            private Optional<Vector2> sizeDelta;

            [SerializeField]
            private Optional<Vector2> anchoredPosition;

            [SerializeField]
            private Optional<Vector2> localScale;

            public void Apply()
            {
                if (!component) return;
                if (offsetMin.Enable)
                {
                    component.offsetMin = offsetMin.Value;
                }

                if (offsetMax.Enable)
                {
                    component.offsetMax = offsetMax.Value;
                }

                if (sizeDelta.Enable)
                {
                    component.sizeDelta = sizeDelta.Value;
                }

                if (anchoredPosition.Enable)
                {
                    component.anchoredPosition = anchoredPosition.Value;
                }

                if (localScale.Enable)
                {
                    // Scale is written on the transform; localScale is the only value here that
                    // does not go through the RectTransform layout properties.
                    component.transform.localScale = localScale.Value;
                }
            }
        }

        /// <summary>
        /// Edits the from and to of the anchored-position tween held by a TweenPlayer, one axis at
        /// a time. Returns quietly if the player is unassigned or has no such animation.
        /// </summary>
        [Serializable]
        class TweenPlayerRectTransformAnchoredPositionPropertySetter : IPropertySetter
        {
            [SerializeField]
            private UnityExtensions.Tween.TweenPlayer component;

            [SerializeField]
            private Optional<float> fromX;

            [SerializeField]
            private Optional<float> toX;

            [SerializeField]
            private Optional<float> fromY;

            [SerializeField]
            private Optional<float> toY;

            public void Apply()
            {
                if (!component) return;
                var animation = component.GetAnimation<UnityExtensions.Tween.TweenRectTransformAnchoredPosition>();
                if (animation == null) return;
                if (fromX.Enable)
                {
                    // Only the chosen axis is replaced and the other is kept; with from at (0, 50)
                    // and fromX enabled at 100, from becomes (100, 50).
                    animation.from = new Vector2(fromX.Value, animation.from.y);
                }

                if (fromY.Enable)
                {
                    animation.from = new Vector2(animation.from.x, fromY.Value);
                }

                if (toX.Enable)
                {
                    animation.to = new Vector2(toX.Value, animation.to.y);
                }

                if (toY.Enable)
                {
                    animation.to = new Vector2(animation.to.x, toY.Value);
                }
            }
        }

        /// <summary>
        /// Writes the enabled grid cell size, spacing and constraint count.
        /// </summary>
        [Serializable]
        class GridLayoutGroupPropertySetter : IPropertySetter
        {
            [SerializeField]
            private GridLayoutGroup component;

            [SerializeField]
            private Optional<Vector2> cellSize;

            [SerializeField]
            private Optional<Vector2> spacing;

            [SerializeField]
            private Optional<int> constraintCount;

            public void Apply()
            {
                if (!component) return;
                if (cellSize.Enable)
                {
                    component.cellSize = cellSize.Value;
                }

                if (spacing.Enable)
                {
                    component.spacing = spacing.Value;
                }

                if (constraintCount.Enable)
                {
                    component.constraintCount = constraintCount.Value;
                }
            }
        }

        /// <summary>
        /// Swaps an Image's sprite only when the Optional is enabled; an enabled Optional holding
        /// null clears the sprite.
        /// </summary>
        [Serializable]
        class SpritePropertySetter : IPropertySetter
        {
            [SerializeField]
            private Image component;

            [SerializeField]
            private Optional<Sprite> sprite;

            public void Apply()
            {
                if (!component) return;
                if (sprite.Enable)
                {
                    component.sprite = sprite.Value;
                }
            }
        }

        /// <summary>
        /// Sets the active state of every listed object; active defaults to true, so a newly added
        /// setter shows its objects.
        /// </summary>
        [Serializable]
        class GameObjectActiveSetter : IPropertySetter
        {
            [SerializeField]
            private GameObject[] gameObjects;

            [SerializeField]
            private bool active = true;

            public void Apply()
            {
                if (gameObjects == null) return;
                for (int i = 0; i < gameObjects.Length; i++)
                {
                    gameObjects[i].SetActive(active);
                }
            }
        }

        /// <summary>
        /// Sets the CanvasGroup's alpha and interactable independently, each only when enabled.
        /// </summary>
        [Serializable]
        class CanvasGroupSetter : IPropertySetter
        {
            [SerializeField]
            private CanvasGroup component;

            [SerializeField]
            private Optional<float> alpha;

            [SerializeField]
            private Optional<bool> interactable;

            public void Apply()
            {
                if (component == null) return;
                if (alpha.Enable)
                {
                    component.alpha = alpha.Value;
                }

                if (interactable.Enable)
                {
                    component.interactable = interactable.Value;
                }
            }
        }

        /// <summary>
        /// Enables or disables every listed Behaviour; enable defaults to true.
        /// </summary>
        [Serializable]
        class BehaviourActiveSetter : IPropertySetter
        {
            [SerializeField]
            private Behaviour[] behaviours;

            [SerializeField]
            private bool enable = true;

            public void Apply()
            {
                if (behaviours == null) return;
                for (int i = 0; i < behaviours.Length; i++)
                {
                    behaviours[i].enabled = enable;
                }
            }
        }

        /// <summary>
        /// Replaces the text of a TMP_Text with the configured I18nText after it passes through
        /// TextUtilityTools.ParserText.
        /// </summary>
        [Serializable, I18nText]
        class TextSetter : IPropertySetter
        {
            [SerializeField]
            private TMPro.TMP_Text component;

            [SerializeField]
            private I18nText text;

            public void Apply()
            {
                if (component == null) return;
                component.text = TextUtilityTools.ParserText(text);
            }
        }

        /// <summary>
        /// Writes the parsed tips text into the TipsBlock's OverrideTipsData.
        /// </summary>
        [Serializable, I18nText]
        class TipsBlockSetter : IPropertySetter
        {
            [SerializeField]
            private TipsBlock component;

            [SerializeField]
            private I18nText tips;

            public void Apply()
            {
                if (component == null) return;
                component.OverrideTipsData = TextUtilityTools.ParserText(tips);
            }
        }

        /// <summary>
        /// Writes the parsed tips text into the ButtonEvent's OverrideTipsText.
        /// </summary>
        [Serializable, I18nText]
        class ButtonEventSetter : IPropertySetter
        {
            [SerializeField]
            private ButtonEvent component;

            [SerializeField]
            private I18nText tips;

            public void Apply()
            {
                if (component == null) return;
                component.OverrideTipsText = TextUtilityTools.ParserText(tips);
            }
        }

        /// <summary>
        /// Writes the parsed tips text into the CommonButton's OverrideTips.
        /// </summary>
        [Serializable, I18nText]
        class CommonButtonSetter : IPropertySetter
        {
            [SerializeField]
            private CommonButton component;

            [SerializeField]
            private I18nText tips;

            public void Apply()
            {
                if (component == null) return;
                component.OverrideTips = TextUtilityTools.ParserText(tips);
            }
        }

        /// <summary>
        /// Writes the parsed tips text into the TabTitleEvent's OverrideTips.
        /// </summary>
        [Serializable, I18nText]
        class TabTitleEventSetter : IPropertySetter
        {
            [SerializeField]
            private TabTitleEvent component;

            [SerializeField]
            private I18nText tips;

            public void Apply()
            {
                if (component == null) return;
                component.OverrideTips = TextUtilityTools.ParserText(tips);
            }
        }

        /// <summary>
        /// Writes the parsed tips text into the SimpleTipsBlock's OverrideTipsData.
        /// </summary>
        [Serializable, I18nText]
        class SimpleTipsBlockSetter : IPropertySetter
        {
            [SerializeField]
            private SimpleTipsBlock component;

            [SerializeField]
            private I18nText tips;

            public void Apply()
            {
                if (component == null) return;
                component.OverrideTipsData = TextUtilityTools.ParserText(tips);
            }
        }
        
        /// <summary>
        /// Sets the LayoutElement's minimum width and height, each only when its Optional is
        /// enabled.
        /// </summary>
        [Serializable,I18nText]
        class LayoutElementSetter : IPropertySetter
        {
            [SerializeField]
            private LayoutElement component;

            [SerializeField]
            private Optional<float> minWidth;

            [SerializeField]
            private Optional<float> minHeight;
            public void Apply()
            {
                if (component == null) return;
                if (minWidth.Enable)
                {
                    component.minWidth = minWidth.Value;
                }

                if (minHeight.Enable)
                {
                    component.minHeight = minHeight.Value;
                }
            }
        }
    }
}
