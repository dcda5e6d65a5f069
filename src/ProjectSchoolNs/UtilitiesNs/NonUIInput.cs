/*
 * Wraps the legacy Input key queries so they report false while a TextMesh Pro input field is
 * selected, which keeps typed text from triggering key shortcuts.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using TMPro;

    public static class NonUIInput
    {
        /// <summary>
        /// True only when a current EventSystem exists and its selected object has a TMP_InputField
        /// component.
        /// </summary>
        public static bool IsEditingInputField
        {
            get
            {
                if (EventSystem.current == null)
                {
                    return false;
                }
                var go = EventSystem.current.currentSelectedGameObject;
                // The Unity bool check also treats a destroyed selected object as nothing
                // selected.
                if (!go)
                {
                    return false;
                }
                return go.TryGetComponent<TMP_InputField>(out _);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            // The editing check comes first, so Input is not queried at all while typing.
            return !IsEditingInputField && Input.GetKeyDown(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !IsEditingInputField && Input.GetKeyUp(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return !IsEditingInputField && Input.GetKey(key);
        }
    }
}
