/*
 * Defines one device's icon table as data: sprites and names keyed by input action path, by
 * control path, by axis direction and by navigation key. The row classes are plain serializable
 * data; only AxisDirectionDisplayItem has logic, an indexer that picks among its three sprites.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.FocusNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// Key-icon table for one device type, optionally limited to one runtime platform.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/System/InputActionDeviceDisplayConfig",
        fileName = "InputActionDeviceDisplayConfig")]
    public class InputActionDeviceDisplayConfig : ScriptableObject
    {
        public Optional<RuntimePlatform> Platform;

        public InputDeviceType InputDeviceType;

        public InputActionDisplayItem[] InputActionDisplayItems;

        public InputControlPathDisplayItem[] InputControlPathDisplayItems;

        public AxisDirectionDisplayItem[] AxisDirectionDisplayItems;

        public NavigateDisplayItem[] NavigateDisplayItems;

        /// <summary>
        /// A TextMeshPro sprite asset, the form TMP uses for sprites embedded in text.
        /// </summary>
        public TMPro.TMP_SpriteAsset emojiTable;
    }

    [Serializable]
    public class InputActionDisplayItem
    {
        /// <summary>
        /// Action and control paths are stored as plain strings; the attributes only mark what kind
        /// of path each string holds.
        /// </summary>
        [InputActionReferences]
        public string ActionPath;

        public Sprite Sprite;
    }

    [Serializable]
    public class InputControlPathDisplayItem
    {
        [InputControlPath]
        public string ControlPath;

        public InputName inputName;

        public Sprite Sprite;
    }

    [Serializable]
    public class AxisDirectionDisplayItem
    {
        /// <summary>
        /// One row per axis action type, with a name and a sprite each for horizontal-only,
        /// vertical-only and full use.
        /// </summary>
        public AxisActionType NavActionType;

        public InputName inputName_H;
        public Sprite HorizontalSprite;

        public InputName inputName_V;
        public Sprite VerticalSprite;
        
        public InputName inputName;
        public Sprite FullSprite;

        /// <summary>
        /// Returns the sprite for the asked direction, and null for any direction without a case
        /// here, so callers must handle null.
        /// </summary>
        public Sprite this[CheckDirectionType checkDirectionType]
        {
            get
            {
                // The indexer returns only the sprite; the matching inputName fields are read
                // directly.
                switch (checkDirectionType)
                {
                    case CheckDirectionType.Horizontal:
                        return HorizontalSprite;
                    case CheckDirectionType.Vertical:
                        return VerticalSprite;
                    case CheckDirectionType.Full:
                        return FullSprite;
                    default:
                        return null;
                }
            }
        }
    }

    [Serializable]
    public class NavigateDisplayItem
    {
        /// <summary>
        /// Maps one navigation key type to its sprite and its name.
        /// </summary>
        public NavigateKeyType NavigateKeyType;

        public Sprite Sprite;

        public InputName inputName;
    }
}
