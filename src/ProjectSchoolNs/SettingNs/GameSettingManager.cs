/*
 * Loads the saved game settings through the framework, initializes them, and rebuilds TextMeshPro
 * font fallback chains now and on every language change. InitAsync runs Init synchronously, and
 * ResetSetting and SaveSetting depend on it having run. For each main font, fallbacks are cleared
 * and rebuilt from the localization fonts: fonts of the current language get priority 0 and the
 * others 1, each font keeps its lowest priority, and the list is sorted. Precedence assets are
 * then put ahead of everything.
 */
using System.Collections;
using System.Linq;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.ManagerNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    public class GameSettingManager : Singleton<GameSettingManager>, IManager
    {
        private GameSettings gameSettings;
        public GameSettings GameSettings => gameSettings;

        private GameSettingsConfig gameSettingsConfig;

        void Init()
        {
            // isNewSetting comes back from the setting manager and is passed on so each settings
            // group knows whether it was freshly created.
            gameSettings = Framework.SettingMgr.GetOrLoadSetting<GameSettings>(out var isNewSetting);

            gameSettings.Init(isNewSetting);

            gameSettingsConfig = Framework.ConfigMgr.GetConfig<GameSettingsConfig>();
            // The handler is added here and Dispose does not remove it.
            Framework.I18nMgr.OnLanguageChanged += OnLanguageChanged;

            RefreshLanguageFontAssets();
        }

        void OnLanguageChanged(Language language)
        {
            RefreshLanguageFontAssets();
        }

        void RefreshLanguageFontAssets()
        {
            DefineLanguage currentDefLanguage = LanguageUtility.ToDefineLanguage(
                Framework.I18nMgr.CurrentLanguage);

            if (gameSettingsConfig.MainFontAssets == null)
                return;

            foreach (TMP_FontAsset mainFontAsset in gameSettingsConfig.MainFontAssets)
            {
                mainFontAsset.fallbackFontAssetTable.Clear();
                var list = new System.Collections.Generic.Dictionary<TMP_FontAsset, int>();

                foreach (LocalizationFontAsset lfa in gameSettingsConfig.LocalizationFontAssets)
                {
                    // A font listed for both another language and the current one ends at priority
                    // 0 whichever entry comes first, since the lower value replaces the higher.
                    int priority = lfa.Language == currentDefLanguage ? 0 : 1;

                    if (lfa.FontAssets == null)
                        continue;

                    foreach (TMP_FontAsset fontAsset in lfa.FontAssets)
                    {
                        if (fontAsset == null)
                            continue;
                        if (!list.TryGetValue(fontAsset, out var last))
                        {
                            list[fontAsset] = priority;
                        }
                        else if (last > priority)
                        {
                            list[fontAsset] = priority;
                        }
                    }
                }

                // The main font is taken out so it never appears in its own fallback list.
                list.Remove(mainFontAsset);
                // Sorting by priority puts current-language fonts before those of other languages.
                mainFontAsset.fallbackFontAssetTable.AddRange(
                    list.OrderBy(t => t.Value)
                        .Select(t => t.Key)
                );

                // Called after the fallback list changes, so the font's cached character data is
                // dropped.
                mainFontAsset.ClearFontAssetData();

                if (gameSettingsConfig.PrecedenceAssets != null && gameSettingsConfig.PrecedenceAssets.Length > 0)
                {
                    // Inserted at index 0 after sorting, so precedence assets come before all
                    // localization fonts whatever the language.
                    mainFontAsset.fallbackFontAssetTable.InsertRange(0, gameSettingsConfig.PrecedenceAssets);
                }

            }
        }

        public void ResetSetting()
        {
            gameSettings.Reset();
        }

        public void SaveSetting()
        {
            Framework.SettingMgr.SaveSetting(gameSettings);
        }

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
            
        }
    }
}
