/*
 * Wraps the display variants of one facility title and shows one at a time, picked by the
 * controller's display mode. SetData binds the facility on every variant; Refresh then switches
 * the active variant, applies scale, forwards refresh requests and brings selection in line with
 * the controller's flag. Disabling the title forgets the active variant, so the next Refresh
 * treats it as newly shown.
 */
using System;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FacilityTitleUI : MonoBehaviour
    {
        [SerializeField] private FacilityTitleDisplay[] displays;
        private MapFacility mapFacility;


        /// <summary>
        /// Every non-null variant is bound, not only the one shown, so switching modes needs no
        /// rebinding.
        /// </summary>
        public void SetData(MapFacility mapFacility)
        {
            this.mapFacility = mapFacility;
            for (int i = 0; i < displays.Length; i++)
            {
                var display = displays[i];
                if (display)
                {
                    display.SetData(mapFacility);
                }
            }
        }

        /// <summary>
        /// The variant now shown, or null before the first Refresh and after OnDisable.
        /// </summary>
        private FacilityTitleDisplay display;
        [NonSerialized] public bool IsSelect;

        /// <summary>
        /// Hides the active variant and forgets it, so the next Refresh takes the switch path and
        /// runs Show, RefreshUI and Select again.
        /// </summary>
        private void OnDisable()
        {
            if (!display)
            {
                return;
            }

            display.gameObject.SetActive(false);
            display = null;
        }

        public void RefreshUI()
        {
            if (display)
            {
                display.RefreshUI();
            }
        }


        public void RefreshFacilityName()
        {
            if (display)
            {
                display.RefreshFacilityName();
            }
        }
        public void RefreshFacilityIcon()
        {
            if (display)
            {
                display.RefreshFacilityIcon();
            }
        }


        public void Select()
        {
            // Guarded so repeated calls do nothing; a variant switch in Refresh applies the
            // selection to the new display.
            if (IsSelect)
            {
                return;
            }

            IsSelect = true;

            if (display)
            {
                display.Select();
            }
        }

        public void DeSelect()
        {
            if (!IsSelect)
            {
                return;
            }

            IsSelect = false;

            if (display)
            {
                display.DeSelect();
            }
        }

        /// <summary>
        /// displayMode indexes displays directly, so the array needs an entry for each mode the
        /// controller produces, 0 and 1. On a switch, the old variant is deselected if needed and
        /// hidden, and the new one is activated, scaled, shown, fully refreshed and selected if
        /// needed. Example: mode moving from 0 to 1 hides displays[0] and shows displays[1].
        /// </summary>
        public void Refresh(int displayMode, bool sizeChanged, float currentSize, bool needRefresh, bool isSelect)
        {
            FacilityTitleDisplay display = displays[displayMode];
            if (sizeChanged)
            {
                transform.localScale = new Vector3(currentSize, currentSize, currentSize);
            }

            if (this.display == display)
            {
                // The same variant with the GameObject inactive is reactivated at the current
                // scale and shown again.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    transform.localScale = new Vector3(currentSize, currentSize, currentSize);
                    if (this.display)
                    {
                        this.display.Show();
                    }
                }
            }
            else
            {
                if (this.display)
                {
                    if (IsSelect)
                    {
                        this.display.DeSelect();
                    }

                    this.display.Hide();
                }

                this.display = display;
                if (this.display)
                {
                    if (!gameObject.activeSelf)
                    {
                        gameObject.SetActive(true);
                    }

                    transform.localScale = new Vector3(currentSize, currentSize, currentSize);
                    this.display.Show();
                    this.display.RefreshUI();
                    if (IsSelect)
                    {
                        this.display.Select();
                    }
                }
            }

            // Runs after any switch, so the refresh reaches the variant now active.
            if (needRefresh)
            {
                RefreshUI();
            }

            // Select and DeSelect do nothing when the state already matches, so only a real change
            // reaches the display.
            if (isSelect != IsSelect)
            {
                if (isSelect)
                {
                    Select();
                }
                else
                {
                    DeSelect();
                }
            }
        }
    }
}
