/*
 * Drives a TMP dropdown that picks which map field layer the map module displays, with option 0
 * meaning no layer. RefreshDropdown rebuilds the layers list and the option list together, so
 * option i always stands for layers[i]. Select hides the current field and shows the chosen layer.
 * LateUpdate keeps the shown value in step with the module's current layer and closes the open
 * list on clicks outside it. A helper component placed on the template fills in per-option
 * tooltips when the dropdown builds its list from that template.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using TimeMode = FrameworkNs.TimeMode;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class MapFieldDropdown : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        /// <summary>
        /// Runs parallel to dropdown.options: slot 0 holds null for the empty option, and each
        /// later slot holds the layer whose icon sits at the same option index.
        /// </summary>
        private readonly List<MapFieldLayer> layers = new List<MapFieldLayer>();

        /// <summary>
        /// Rebuilds the options first so that layers matches the list being shown, then sets
        /// tooltips on the list's TipsBlock items by position. Item 0 gets the localized text for
        /// the empty choice, and items at or beyond layers.Count are left unchanged.
        /// </summary>
        private void OnShowDropdown()
        {
            RefreshDropdown();
            dropdown.RefreshShownValue();
            var list = transform.Find("Dropdown List");
            // Returns without setting tooltips when no list object exists under this dropdown.
            if (!list)
            {
                return;
            }

            var es = list.GetComponentsInChildren<TipsBlock>();
            for (var i = 0; i < es.Length; ++i)
            {
                if (i == 0)
                {
                    es[i].OverrideTipsData = Framework.I18nMgr.GetText("无");
                }
                else if (i < layers.Count)
                {
                    es[i].OverrideTipsData = layers[i].NameI18n.GetText();
                }
            }
        }

        private class Mono : MonoBehaviour
        {
            public MapFieldDropdown MapFieldDropdown;

            /// <summary>
            /// The template carries this component with MapFieldDropdown already set, so a list
            /// built from the template runs this Awake with the same reference.
            /// </summary>
            private void Awake()
            {
                if (MapFieldDropdown)
                {
                    MapFieldDropdown.OnShowDropdown();
                }
            }
        }

        public Sprite placeholderIcon;

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            // The tooltip hook is attached only when a template is assigned.
            if (dropdown.template)
            {
                dropdown.template.gameObject.AddComponent<Mono>().MapFieldDropdown = this;
            }

            dropdown.onValueChanged.AddListener(Select);

            // This handler is removed in OnDestroy.
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
            RefreshDropdown();
        }

        private void Select(int i)
        {
            // Hides the current field and clears a selected field source before deciding anything,
            // so choosing option 0 leaves no layer shown.
            Module<MapModule>.Instance.mapFieldModule.Hide();
            if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget
                is I_MapFieldSource)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
            }

            if (i == 0)
            {
                return;
            }

            // For example, picking option 2 shows layers[2], the layer whose icon was third in the
            // list.
            Module<MapModule>.Instance.mapFieldModule.Show(layers[i]);
        }

        private void Start()
        {
            // Waits 0.01 seconds of unscaled time, so the call does not depend on the game's time
            // scale, then opens and closes the list once and sets the template canvas sorting
            // order to 41.
            Singleton<TimerManager>.Instance.AddDelayCall(0.01f, TimeMode.Unscale, () =>
            {
                // The dropdown may have been destroyed before the delayed call runs.
                if (!dropdown)
                {
                    return;
                }

                dropdown.Show();
                dropdown.Hide();
                var t = dropdown.template.GetComponent<Canvas>();
                if (t)
                {
                    t.sortingOrder = 41;
                }
            });
        }


        private void OnDestroy()
        {
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;
        }

        private void LateUpdate()
        {
            // When no layer is displayed and currentDisplayLayer is null, IndexOf matches slot 0
            // and the empty option is shown. Any other miss means layers is out of date, so it is
            // rebuilt.
            var i = layers.IndexOf(Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer);
            if (i >= 0)
            {
                // SetValueWithoutNotify keeps Select from running, which would hide and show the
                // field again every frame.
                dropdown.SetValueWithoutNotify(i);
            }
            else
            {
                RefreshDropdown();
            }

            if (dropdown.IsExpanded)
            {
                if (Module<InputModule>.Instance.LeftOrRightButtonDown)
                {
                    var scrollRect = dropdown.GetComponentInChildren<ScrollRect>();
                    if (scrollRect)
                    {
                        var rectTextform = scrollRect.rectTransform();
                        // Converts the mouse position into the scroll rect's local space, so that
                        // any left or right press outside its rect closes the open list.
                        var p = (Vector2)rectTextform.worldToLocalMatrix.MultiplyPoint(Module<InputModule>.Instance
                            .MousePosition);
                        if (!rectTextform.rect.Contains(p))
                        {
                            dropdown.Hide();
                        }
                    }
                }
            }
            else
            {
                // After the list closes, the dropdown is cleared from the EventSystem selection so
                // it does not stay the selected UI object.
                if (EventSystem.current.currentSelectedGameObject == dropdown.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        private void RefreshDropdown()
        {
            layers.Clear();
            layers.Add(null);
            var options = dropdown.options;
            options.Clear();
            options.Add(new TMP_Dropdown.OptionData(placeholderIcon));
            foreach (var (id, hs) in Module<MapModule>.Instance.mapFieldModule.layerSources)
            {
                // Only ids that have at least one source and a matching entry in idDict become
                // options. Each option shows an icon only, and slot 0 uses placeholderIcon.
                if (hs.Count > 0 && Module<MapModule>.Instance.mapFieldModule.idDict.TryGetValue(id, out var layer))
                {
                    layers.Add(layer);
                    options.Add(new TMP_Dropdown.OptionData(layer.icon));
                }
            }

            // Assigns the edited list back so the dropdown applies the changed options.
            dropdown.options = options;
        }


        private void I18nMgrOnOnLanguageChanged(Language language)
        {
            RefreshDropdown();
            // Resets the shown value to 0 without calling Select, so the displayed field is left
            // alone. LateUpdate then moves the shown value back to the current layer's index.
            dropdown.SetValueWithoutNotify(0);
        }
    }
}
