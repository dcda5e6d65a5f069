using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Reads the screen settings that the engine's player keeps among the player preferences
    /// (the registry on Windows) from the last run.
    /// </summary>
    public static class UnityRegistryUtils
    {
        private const string FullscreenModeKey = "Screenmanager Fullscreen mode";
        private const string WidthKey = "Screenmanager Resolution Width";
        private const string HeightKey = "Screenmanager Resolution Height";

        public static bool TryScreenFullscreenMode(out int mode)
        {
            mode = PlayerPrefs.GetInt(FullscreenModeKey, -1);
            return PlayerPrefs.HasKey(FullscreenModeKey);
        }

        public static bool TryGetScreenResolution(ref Vector2Int resolution)
        {
            if (!PlayerPrefs.HasKey(WidthKey) || !PlayerPrefs.HasKey(HeightKey))
            {
                return false;
            }
            resolution = new Vector2Int(PlayerPrefs.GetInt(WidthKey), PlayerPrefs.GetInt(HeightKey));
            return true;
        }
    }
}
