/*
 * Renders one row of the save-archive list. When the list view hands it an IArchiveInfo, OnSetData
 * fills in the name, the formatted create and save times, the localized mode name, the save-kind
 * label, an optional old-archive marker and a game-version badge. It also enables the highlight
 * image when this cell's index is selected in the shared list context. A button click calls
 * SelectCell, so selection goes through the list view.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ArchiveElementUI : ListViewCell<IArchiveInfo>
    {
        [SerializeField]
        private Button btn;

        [SerializeField]
        private TMPro.TextMeshProUGUI nameText;

        [SerializeField]
        private TMPro.TextMeshProUGUI createTimeText;

        [SerializeField]
        private TMPro.TextMeshProUGUI saveTimeText;

        [SerializeField]
        private TMPro.TextMeshProUGUI modeText;

        [SerializeField]
        private TMPro.TextMeshProUGUI saveModeText;

        [SerializeField]
        private SimpleContentUI versionUI;

        [SerializeField]
        private GameObject highlightGo;

        [SerializeField]
        private GameObject lowVersionGo;

        private void Awake()
        {
            btn.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            SelectCell();
        }

        protected override void OnSetData(IArchiveInfo archiveInfo)
        {
            // Both stored times are read as DateTime tick counts and shown to the minute in
            // year/month/day-hour:minute form.
            createTimeText.text = new System.DateTime(archiveInfo.CreateTime)
                .ToString("yyyy/MM/dd-HH:mm");
            saveTimeText.text = new System.DateTime(archiveInfo.SaveTime)
                .ToString("yyyy/MM/dd-HH:mm");

            var detailArchiveData = archiveInfo.GetInfoData<ArchiveDetailArchiveData>();

            nameText.text = archiveInfo.FullName;

            var gameStartParameter = detailArchiveData.GameStartParameter;
            var modeName = gameStartParameter.ModeName;

            // If GameModeModule has no mode under the saved name, the label falls back to the
            // literal "Unknown".
            if (Module<GameModeModule>.Instance.TryGetGameMode(modeName, out var gameMode))
            {
                modeText.text = gameMode.ModeI18n.GetText();
            }
            else
            {
                modeText.text = "Unknown";
            }

            if (lowVersionGo)
            {
                // The marker is optional. It compares the archive's format version with the
                // archive manager's current version, not with the game version.
                lowVersionGo.SetActive(archiveInfo.Version < Framework.ArchiveMgr.Version);
            }

            // The badge shows only when both the running app version and the saved game version
            // parse. A save from a newer game gets the warning sprite; otherwise the sprite stays
            // null.
            if (GameVersionUtil.TryConvert2Version(Application.version, out var currentVersion)
                && GameVersionUtil.TryConvert2Version(archiveInfo.GameVersion, out var saveVersion))
            {
                var sprite = (Sprite)null;
                if (saveVersion > currentVersion)
                {
                    sprite = SpriteTable.GetSprite("I_icon_orgBlockState_wrong");
                }

                versionUI.Visible = true;
                versionUI.SetData(GameVersionUtil.ToDisplayString(saveVersion), sprite);
            }
            else
            {
                versionUI.Visible = false;
            }

            saveModeText.text = archiveInfo.IsAutoSave
                ? Framework.I18nMgr.GetText("自动保存")
                : Framework.I18nMgr.GetText("手动保存");

            // The highlight follows selection as of this call, through the Image's enabled flag
            // rather than the GameObject's active state.
            if (highlightGo && highlightGo.TryGetComponent<Image>(out var image))
            {
                image.enabled = Context.IsSelected(Index);
            }
        }
    }
}
