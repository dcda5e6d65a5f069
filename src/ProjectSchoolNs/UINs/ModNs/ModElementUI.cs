/*
 * A list cell that shows one mod's icon, name, version and channel, along with its selection
 * highlight and enable/disable controls. Clicking the cell selects it. The enable and disable
 * buttons start or stop the mod in the ModManager's runner and then redraw the cell.
 */
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ModNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ModElementUI : ProjectSchoolNs.UINs.DataUIWidgetBase<IMod>
    {
        [SerializeField] private Button baseButton;
        [SerializeField] private Image iconImage;
        [SerializeField] private TextMeshProUGUI modName;
        [SerializeField] private TextMeshProUGUI version;
        [SerializeField] private ModChannelElementUI modChannelElementUI;
        [SerializeField] private GameObject highlightGo;
        [SerializeField] private Button enable;
        [SerializeField] private Button disable;

        private void Awake()
        {
            // A click on the cell body selects this cell through the list's selection handling.
            baseButton.onClick.AddListener(SelectCell);
            enable.onClick.AddListener(EnableMod);
            disable.onClick.AddListener(DisableMod);
        }

        private void DisableMod()
        {
            Singleton<ModManager>.Instance.ModRunner.Shutdown(GenericData.Location);
            // Redraws the cell so the enable and disable buttons reflect the runner's new state.
            RefreshUI();
        }

        private void EnableMod()
        {
            Singleton<ModManager>.Instance.ModRunner.Setup(GenericData.Location);
            RefreshUI();
        }

        protected override void RefreshUI(IMod data)
        {
            // The highlight image is turned on only while the list context marks this cell's index
            // as selected.
            if (highlightGo && highlightGo.TryGetComponent(out Image highlightImage))
            {
                highlightImage.enabled = Context.IsSelected(Index);
            }
            iconImage.sprite = data.Icon ?? Singleton<ModManager>.Instance.Config.DefaultModIcon;

            // Picks the display language for the name. It starts with the game's current mod
            // language, and if that name is empty it moves to the language mapped from
            // Language.Undefined.
            var modLanguageType = Singleton<ModManager>.Instance.GameContext.LocalizationContext.LanguageType;
            if (string.IsNullOrEmpty(data.Metadata.GetName(modLanguageType)))
            {
                modLanguageType = ModLanguageUtil.ToModLanguageType(FrameworkNs.LocalizationNs.Language.Undefined);
                if (string.IsNullOrEmpty(data.Metadata.GetName(modLanguageType)))
                {
                    foreach (ModLanguageType t in Enum.GetValues(typeof(ModLanguageType)))
                    {
                        if (string.IsNullOrEmpty(data.Metadata.GetName(modLanguageType)))
                        {
                            modLanguageType = t;
                        }
                    }
                }
            }
            modName.text = data.Metadata.GetName(modLanguageType);
            version.text = data.Metadata.Version;

            // Only one button is shown at a time. A running mod shows Disable, and a stopped mod
            // shows Enable.
            var isEnable = Singleton<ModManager>.Instance.ModRunner.IsEnable(data.Location);
            modChannelElementUI.SetData(data.Location);
            enable.gameObject.SetActive(!isEnable);
            disable.gameObject.SetActive(isEnable);
        }
    }
}
