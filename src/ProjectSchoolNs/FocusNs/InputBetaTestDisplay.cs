/*
 * Shows one set of objects and hides another depending on whether FocusManager reports gamepad
 * mode. It subscribes to OnFocusModeChanged while the component is enabled.
 */
using UnityEngine;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.FocusNs
{
    public class InputBetaTestDisplay : MonoBehaviour
    {
        [SerializeField] private GameObject[] visibles;
        [SerializeField] private GameObject[] unvisibles;
        private void OnEnable()
        {
            FocusManager.Instance.OnFocusModeChanged += OnFocusModeChanged;
            // Called once right away so the objects match the current mode on enable, not only
            // after the next change.
            OnFocusModeChanged();
        }

        private void OnDisable()
        {
            FocusManager.Instance.OnFocusModeChanged -= OnFocusModeChanged;
        }

        private void OnFocusModeChanged()
        {
            bool isEnabled = false;
            isEnabled = FocusManager.Instance.IsEnableGamePad;

            if (CollectionUtility.IsNotNullOrEmpty(visibles))
            {
                for (int i = 0; i < visibles.Length; i++)
                {
                    // Null or destroyed entries in the serialized arrays are skipped.
                    if (visibles[i])
                    {
                        visibles[i].SetActive(isEnabled);
                    }
                }
            }

            if (CollectionUtility.IsNotNullOrEmpty(unvisibles))
            {
                for (int i = 0; i < unvisibles.Length; i++)
                {
                    if (unvisibles[i])
                    {
                        // The unvisibles get the opposite state, so the two groups are never shown
                        // together.
                        unvisibles[i].SetActive(!isEnabled);
                    }
                }
            }
        }
    }
}
