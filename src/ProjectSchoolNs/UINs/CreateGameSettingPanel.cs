/*
 * Sets up a new game across two pages. Public SetMode either starts a game at once with only the
 * mode name or shows this panel and fills every switch from the mode's maps, the preset's step
 * tables and the difficulty and speed enums. Each switch handler writes into currentPreset, the
 * single GameStartParameter that the confirm button passes to NewGame. Editing any single step
 * relabels the run as Custom, while picking a named difficulty replaces the whole preset and moves
 * each step switch to match. The next button tweens from the first page to the detail page.
 */
using System;
using System.Linq;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class CreateGameSettingPanel : UIPanelBase
    {
        [SerializeField] private Image iconImg = null;
        [SerializeField] private TMP_Text descTxt = null;
        [SerializeField] private TMP_Text temperatureTxt = null;
        [SerializeField] private TMP_Text climateTxt = null;
        [SerializeField] private TMP_Text otherAreaCountTxt = null;

        /// <summary>
        /// Positions on this switch index the maps array, not gameModeConfig.MapConfigs directly.
        /// </summary>
        [SerializeField] private CommonUIHorizontalSwitch mapSelect = null;

        /// <summary>
        /// Positions are treated as GameDifficultyType values both when read and when the step
        /// handlers set it, so list order must match enum order.
        /// </summary>
        [SerializeField] private CommonUIHorizontalSwitch difficultySelect = null;

        [FormerlySerializedAs("gameSpeedSelect")] 
        [SerializeField] private CommonUIHorizontalSwitch gameLoopSpeedSelect = null;

        [SerializeField] private TipsBlock gameLoopSpeedSelectTips = null;

        [SerializeField] private Button nextButton = null;
        
        [SerializeField]private GameObject secondRoot = null;
        [SerializeField]private GameObject firstPage = null;

        [SerializeField] private CommonUIHorizontalSwitch startCurrencySelect = null;
        [SerializeField] private CommonUIHorizontalSwitch PersonnelRequirementDifficultySelect = null;
        [SerializeField] private CommonUIHorizontalSwitch ExamDifficultySelect = null;
        [SerializeField] private CommonUIHorizontalSwitch SellingLossFactorSelect = null;
        [SerializeField] private CommonUIHorizontalSwitch SalesValueFactorSelect = null;
        [SerializeField] private CommonUIHorizontalSwitch DisasterIntensitySelect = null;
        [SerializeField] private CommonUIHorizontalSwitch CompetitionIntensitySelect = null;
        [SerializeField] private CommonUIHorizontalSwitch ManageDifficultyStepSelect = null;
        [SerializeField] private CommonUIHorizontalSwitch styleSelect = null;

        [SerializeField] private Button comfirmBtn = null;


        /// <summary>
        /// Set by SetMode; MapIndex in currentPreset is a position in this config's MapConfigs
        /// list.
        /// </summary>
        private GameModeConfig gameModeConfig;
        /// <summary>
        /// Display-order copy of the mode's maps, which can differ from MapConfigs after the
        /// language swap in SetMode.
        /// </summary>
        private MapConfig[] maps = null;
        /// <summary>
        /// Every handler mutates this object in place, and OnClickComfirm hands it to NewGame.
        /// </summary>
        private GameStartParameter currentPreset = new GameStartParameter();


        /// <summary>
        /// Listeners are attached here, before SetMode fills any switch with data.
        /// </summary>
        private void Awake()
        {
            mapSelect.onValueChanged.AddListener(OnMapSelectChanged);
            difficultySelect.onValueChanged.AddListener(OnDifficultySelectChanged);
            gameLoopSpeedSelect.onValueChanged.AddListener(OnGameLoopSpeedSelectChanged);

            startCurrencySelect.onValueChanged.AddListener(OnStartCurrencySelectChanged);
            PersonnelRequirementDifficultySelect.onValueChanged.AddListener(
                OnPersonnelRequirementDifficultySelectChanged);
            ExamDifficultySelect.onValueChanged.AddListener(OnExamDifficultySelectChanged);
            SellingLossFactorSelect.onValueChanged.AddListener(OnSellingLossFactorSelectChanged);
            SalesValueFactorSelect.onValueChanged.AddListener(OnSalesValueFactorSelectChanged);
            DisasterIntensitySelect.onValueChanged.AddListener(OnDisasterIntensitySelectChanged);
            CompetitionIntensitySelect.onValueChanged.AddListener(OnCompetitionIntensitySelectChanged);
            ManageDifficultyStepSelect.onValueChanged.AddListener(OnManageDifficultyStepSelectChanged);
            styleSelect.onValueChanged.AddListener(OnStyleSelectChanged);
            comfirmBtn.onClick.AddListener(OnClickComfirm);
            
            nextButton.onClick.AddListener(ShowDetail);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Both roots need a TweenPlayer component, or GetComponent returns null and the call
        /// throws.
        /// </summary>
        void ShowDetail()
        {
            secondRoot.GetComponent<TweenPlayer>().SetForwardDirectionAndEnabled();
            firstPage.GetComponent<TweenPlayer>().SetBackDirectionAndEnabled();
        }

        #region PrepareMap
        //管理难度改动
        private void OnManageDifficultyStepSelectChanged(int arg0)
        {
            // Cloning before the write keeps a preset object taken from GameDifficultyConfig in
            // OnDifficultySelectChanged from being changed.
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.ManageDifficultyStep = arg0;
            // Any hand-picked step makes the run Custom, and the difficulty switch is moved to
            // show that, passing false.
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //启动资金改动
        private void OnStartCurrencySelectChanged(int arg0)
        {
            // Every step handler follows this pattern: clone, store the switch position as the
            // step value, then mark Custom.
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.StartCurrencyStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //人员需求难度改动
        private void OnPersonnelRequirementDifficultySelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.PersonnelRequirementDifficultyStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //竞争烈度改动
        private void OnCompetitionIntensitySelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.CompetitionIntensityStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //灾难烈度改动
        private void OnDisasterIntensitySelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.DisasterIntensityStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //销售增益改动
        private void OnSalesValueFactorSelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.SalesValueFactorStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //销售损耗改动
        private void OnSellingLossFactorSelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.SellingLossFactorStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }

        //考试难度改动
        private void OnExamDifficultySelectChanged(int arg0)
        {
            currentPreset.Preset = currentPreset.Preset.Clone();
            currentPreset.Preset.ExamDifficultyStep = arg0;
            currentPreset.Preset.GameDifficulty = GameDifficultyType.Custom;
            difficultySelect.SetSelection((int)currentPreset.Preset.GameDifficulty, false);
        }
        /// <summary>
        /// Style is not part of difficulty, so unlike the step handlers this leaves GameDifficulty
        /// alone.
        /// </summary>
        private void OnStyleSelectChanged(int arg0)
        {
            currentPreset.StyleIndex = arg0;
        }

        /// <summary>
        /// Starts the game with currentPreset exactly as the switches left it.
        /// </summary>
        private void OnClickComfirm()
        {
            Singleton<GameManagerV2>.Instance.NewGame(currentPreset);
        }

        /// <summary>
        /// The index refers to the display-order maps array, and IndexOf turns it back into a
        /// MapConfigs position. Example: with the first two maps swapped, index 0 holds
        /// MapConfigs[1], so MapIndex becomes 1.
        /// </summary>
        private void OnMapSelectChanged(int index)
        {
            var map = maps[index];
            currentPreset.MapIndex = gameModeConfig.MapConfigs.IndexOf(map);
            iconImg.sprite = map.Icon;
            descTxt.text = map.DescI18n.GetText();
            climateTxt.text = map.mapStyle.styleName.GetText();
            // Each number uses the sections positive;negative;zero. So 12.5 prints "+12.5", -3
            // prints "-3" and 0 prints "0", giving for example "-3~+12.5℃".
            temperatureTxt.text =
                $"{map.TemperatureRange.x:+#.#;-#.#;0}~{map.TemperatureRange.y:+#.#;-#.#;0}℃";
            
            // The count is 0 when map tests false or its Lands list is null.
            int otherAreaCount = map ? map.Lands?.Count ?? 0 : 0;
            otherAreaCountTxt.text = otherAreaCount + Framework.I18nMgr.GetText("块");
        }
        
        private void OnDifficultySelectChanged(int index)
        {
            //解除原本难度设置的共享配置引用
            currentPreset.Preset = currentPreset.Preset.Clone();
            // The switch position is cast straight to the enum, so positions and
            // GameDifficultyType values must line up.
            currentPreset.Preset.GameDifficulty = (GameDifficultyType)index;
            var config = Framework.ConfigMgr.GetConfig<GameDifficultyConfig>();

            switch (currentPreset.Preset.GameDifficulty)
            {
                case GameDifficultyType.Custom:
                    // Custom only relabels the run: the step values already in the preset stay as
                    // they are, and no step switch moves.
                    return;
                default:
                    // The config's preset for this level replaces the current one, dropping any
                    // earlier hand-picked steps.
                    currentPreset.Preset = config.GetDifficultyPreset(currentPreset.Preset.GameDifficulty);
                    // Cloning right after fetching means currentPreset never holds the config's
                    // own instance.
                    currentPreset.Preset = currentPreset.Preset.Clone();
                    //更新各项设置
                    startCurrencySelect.SetSelection(currentPreset.Preset.StartCurrencyStep, false);
                    PersonnelRequirementDifficultySelect.SetSelection(currentPreset.Preset.PersonnelRequirementDifficultyStep, false);
                    ExamDifficultySelect.SetSelection(currentPreset.Preset.ExamDifficultyStep, false);
                    SellingLossFactorSelect.SetSelection(currentPreset.Preset.SellingLossFactorStep, false);
                    SalesValueFactorSelect.SetSelection(currentPreset.Preset.SalesValueFactorStep, false);
                    DisasterIntensitySelect.SetSelection(currentPreset.Preset.DisasterIntensityStep, false);
                    CompetitionIntensitySelect.SetSelection(currentPreset.Preset.CompetitionIntensityStep, false);
                    ManageDifficultyStepSelect.SetSelection(currentPreset.Preset.ManageDifficultyStep, false);
                    break;
            }
        }
        
        /// <summary>
        /// As with difficulty, the position is cast directly, so the speed list built in SetMode
        /// must follow enum order.
        /// </summary>
        private void OnGameLoopSpeedSelectChanged(int index)
        {
            currentPreset.gameLoopSpeed = (GameLoopSpeed)index;
        }

        /// <summary>
        /// Fills every switch for one mode, and the order matters. Styles are filled before maps so
        /// the map listener can select a style. Maps are swapped before their labels are set. The
        /// difficulty selection comes before the sandbox disaster override.
        /// </summary>
        private void SetMode(GameModeConfig gameModeConfig, bool isinit)
        {
            this.currentPreset.ModeName = gameModeConfig.ModeI18n.Value;
            this.gameModeConfig = gameModeConfig;
            maps = gameModeConfig.MapConfigs.ToArray();

            var styleGroups = BuildingStyleTable.globalConfig.styleGroups;
            // Style positions run from 0 to the last style group, and OnStyleSelectChanged stores
            // them as StyleIndex.
            styleSelect.SetData(styleGroups.ConvertTo(s=>s.nameI18n.GetText()),0, 0, styleGroups.Length-1);
            // This listener and the map listener below are added on each call to this method, in
            // addition to those attached in Awake.
            styleSelect.onValueChanged.AddListener((i) =>
            {
                currentPreset.StyleIndex = i;
            });
            // The initial style comes from MapConfigs at the map switch's current position, which
            // is read before the map list is filled below.
            styleSelect.SetSelection((int)gameModeConfig.MapConfigs[mapSelect.CurrentSelection].styleGroup,true);
            mapSelect.onValueChanged.AddListener((i) =>
            {
                // Looks up maps rather than MapConfigs, so the style follows the display order
                // after any swap.
                styleSelect.SetSelection((int)maps[i].styleGroup,true);
            });
            
            var language = LanguageUtility.ToDefineLanguage(Framework.I18nMgr.CurrentLanguage);
            if ((language == DefineLanguage.ChineseSimplified ||
                 language == DefineLanguage.ChineseTraditional) && maps.Length > 1)
            {
                // For Chinese the first two maps swap places, so a different map is the default;
                // only done when there are at least two maps.
                maps.Swap(0, 1);
            }

            // Labels are built from the array after the swap, so the labels, the maps array and
            // OnMapSelectChanged all share one order.
            mapSelect.SetData(maps.Select(tmp => tmp.NameI18n.GetText()).ToArray());
            mapSelect.SetSelection(0, true);

            // Labels come from currentPreset.Preset.Config, and each position is stored unchanged
            // as the matching step value by the handlers.
            startCurrencySelect.SetData(currentPreset.Preset.Config.StartCurrencyStep
                .Select(t => t.title.GetText()).ToArray());
            // In sandbox modes the switch's parent row is hidden, but its step value is still part
            // of the preset passed to NewGame.
            startCurrencySelect.transform.parent.gameObject.SetActive(!gameModeConfig.isSandBox);


            PersonnelRequirementDifficultySelect.SetData(currentPreset.Preset.Config.PersonnelRequirementDifficultyStep
                .Select(t => t.title.GetText()).ToArray());


            ExamDifficultySelect.SetData(currentPreset.Preset.Config.ExamDifficultyStep
                .Select(t => t.title.GetText()).ToArray());

            ManageDifficultyStepSelect.SetData(currentPreset.Preset.Config.ManageDifficultyStep
                .Select(t => t.title.GetText()).ToArray());

            SellingLossFactorSelect.SetData(currentPreset.Preset.Config.SellingLossFactorStep
                .Select(t => t.title.GetText()).ToArray());
            SellingLossFactorSelect.transform.parent.gameObject.SetActive(!gameModeConfig.isSandBox);

            SalesValueFactorSelect.SetData(currentPreset.Preset.Config.SalesValueFactorStep
                .Select(t => t.title.GetText()).ToArray());   
            SalesValueFactorSelect.transform.parent.gameObject.SetActive(!gameModeConfig.isSandBox);
            
            DisasterIntensitySelect.SetData(currentPreset.Preset.Config.DisasterIntensityStep
                .Select(t => t.title.GetText()).ToArray());

            CompetitionIntensitySelect.SetData(currentPreset.Preset.Config.CompetitionIntensityStep
                .Select(t => t.title.GetText()).ToArray());

            GameDifficultyType[] difficultyArray = EnumUtility.GetEnumValues<GameDifficultyType>();
            string[] difficultyTextArray = difficultyArray.Select(TextTable.GetGameDifficultyText).ToArray();

            // An upper bound of Length-2 leaves the last difficulty in enum order out of the
            // selectable range, and the selection then starts at position 1.
            difficultySelect.SetData(difficultyTextArray, 1, 0, difficultyTextArray.Length - 2);
            difficultySelect.SetSelection(1, true);

            // This comes after the difficulty selection, so the sandbox disaster step is the one
            // left on the switch.
            if (gameModeConfig.isSandBox)
            {
                DisasterIntensitySelect.SetSelection(3, true);
            }

            GameLoopSpeed[] speedArray = EnumUtility.GetEnumValues<GameLoopSpeed>();
            string[] speedTextArray = speedArray.Select(TextTable.GetGameLoopSpeedText).ToArray();
            // The upper bound comes from speedTextArray, so every speed can be picked.
            gameLoopSpeedSelect.SetData(speedTextArray, 0, 0, speedTextArray.Length - 1);
            gameLoopSpeedSelect.SetSelection(0, true);
            // The callback reads the switch position when a tip is requested, so the tip follows
            // later speed changes.
            gameLoopSpeedSelectTips.getTipsObject = GetLoopSpeedTips;
        }

        private GameObject GetLoopSpeedTips()
        {
            return TipsUtility.GetTextTips(
                TextTable.GetGameLoopSpeedText((GameLoopSpeed)gameLoopSpeedSelect.CurrentSelection));
        }

        /// <summary>
        /// Modes found with at least one map show and fill this panel. Unknown modes, or modes with
        /// no maps, skip setup and start a game whose parameters carry only the mode name.
        /// </summary>
        public void SetMode(string mode)
        {
            if (Module<GameModeModule>.Instance.TryGetGameMode(mode, out var config)
                && !config.MapConfigs.IsNullOrEmpty())
            {
                gameObject.SetActive(true);
                SetMode(config, true);
            }
            else
            {
                Singleton<GameManagerV2>.Instance.NewGame(new GameStartParameter() { ModeName = mode });
            }
        }

        #endregion
    }
}
