/*
 * Runs a match for a custom club as a timed preview with a progress bar. Enabling the panel clears
 * the UI states, locks time updates, hides the main UI, disables map selection and deactivates the
 * management module; SetData fills names, icons and powers, chooses a video, image or default
 * preview from the extension of the club's match file, and starts the game. Update turns video
 * time or elapsed real time into progress; reaching 1, or a skip, calls MatchFinish, which runs
 * once, fades to black and then has OnMatchEnd undo the enable steps and raise OnMatchFinish.
 * CustomClubMatchPlanPanel only holds the match passed to it.
 */
using System;
using System.IO;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.OtherForcesNs;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.UI;
using MapModule = ProjectSchoolNs.WorldNs.MapModule;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public sealed class CustomClubMatchPanel : MonoBehaviour,IClubMatchPanel
    {
        [SerializeField] 
        private TextMeshProUGUI playerSchoolNameText, enemySchoolNameText;
        [SerializeField]
        private SchoolBadgeUIWidget[] playerSchoolIcons;
        [SerializeField]
        private Image[] enemySchoolIcons;

        [SerializeField]
        private TMP_Text clubName;
        [SerializeField]
        private TextMeshProUGUI playerPowerText, enemyPowerText;

        /// <summary>
        /// Indexed by the PreviewType value cast to int: 0 Default, 1 Video, 2 Png; Duration is
        /// read for Default and Png.
        /// </summary>
        [SerializeField]
        private PreviewConfig[] previewConfigs;
        [SerializeField]
        private Image progressImg;
        [SerializeField]
        private VideoPlayer videoPreview;
        [SerializeField]
        private Image imgPreview;
        
        [SerializeField]
        private SkipUIHandler skipUIHandler;

        private IClubMatchCourt court;
        private ClubMatchSchool enemy;

        /// <summary>
        /// The member order must match previewConfigs, since the value is used as an index.
        /// </summary>
        private enum PreviewType
        {
            Default,
            Video,
            Png
        }

        [Serializable]
        private struct PreviewConfig
        {
            public GameObject Go;
            public float Duration;
        }

        private PreviewType previewType;

        public event Action OnMatchFinish;

        private float startTime;

        private void Awake()
        {
            // Skipping routes to MatchFinish, the same path as a preview that runs to the end.
            if (skipUIHandler)
                skipUIHandler.RegisterSkip(new SkipHandle()
                {
                    Enable = true,
                    SkipTime = 1.25f,
                    OnSkip = MatchFinish
                });
        }
        
        /// <summary>
        /// Each step here is reversed in OnMatchEnd.
        /// </summary>
        private void OnEnable()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.UITopSSM.PopAllStates();
            Module<TimeModule>.Instance.AddTimeUpdateLocker(this);
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
            UI_Main.Instance.SetFacilityUIRootState(false);
            UI_Main.Instance.HideMainButtomPanel();
            Module<MapModule>.Instance.MapSelecterSubModule.Disable();
            if (SingletonMonoBehaviour<ManagementModule>.Instance)
                SingletonMonoBehaviour<ManagementModule>.Instance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Expects court.Club to be a CustomClub, whose mod asset supplies the match file.
        /// </summary>
        public void SetData(IClubMatchCourt court,ClubMatchSchool enemy)
        {
            this.court = court;
            this.enemy = enemy;
            // The player's school name comes from the current forces, the enemy's from the enemy
            // school.
            var forces = Module<OtherForcesModule>.Instance.currentForces;
            if (playerSchoolNameText)
            {
                playerSchoolNameText.text = forces.GetforceName;
            }

            if (enemySchoolNameText)
            {
                enemySchoolNameText.text = enemy.school.name;
            }

            if (playerSchoolIcons != null)
            {
                foreach (var schoolBadgeUIWidget in playerSchoolIcons)
                {
                    schoolBadgeUIWidget.RefreshUI();
                }
            }

            if (enemySchoolIcons!=null)
            {
                foreach (var image in enemySchoolIcons)
                {
                    image.sprite = enemy.school.icon;
                }
            }

            if (clubName)
            {
                clubName.text = court.Club.ClubConfig.GetMatchName();
            }

            if (playerPowerText)
            {
                playerPowerText.text = court.Teams[0].GetScore().ToString();
            }
            if (enemyPowerText)
            {
                enemyPowerText.text = enemy.score.ToString();
            }

            var club = court.Club as CustomClub;
            string path = club.ClubModAsset.GetFilePath(club.ClubCompositionModData.Club.MatchFileName);
            // Any other extension keeps Default; the switch is case-sensitive, so ".MP4" or ".gif"
            // both fall back to Default.
            previewType = PreviewType.Default;
            switch (Path.GetExtension(path))
            {
                case ".mp4":
                case ".avi":
                case ".mov":
                case ".wmv":
                    previewType = PreviewType.Video;
                    // The local file path is turned into a file URL for the VideoPlayer.
                    videoPreview.url = "file:///"+path;
                    videoPreview.Play();
                    break;
                case ".png":
                case ".jpg":
                case ".exr":
                case ".tag":
                    previewType = PreviewType.Png; 
                    imgPreview.sprite = TextureUtility.LoadSprite(path, out var _);
                    break;
            }

            // Only the config matching the chosen preview type is active.
            for (int i = 0; i < previewConfigs.Length; i++)
            {
                if (previewConfigs[i].Go)
                {
                    previewConfigs[i].Go.SetActive(i == (int)previewType);
                }
            }

            // The bar starts empty before the game begins.
            if (progressImg)
                progressImg.fillAmount = 0;
            StartMatch();
        }

        private void StartMatch()
        {
            court.Game.StartGame();
            // Real time since startup ignores the time scale, so Default and Png progress advances
            // at wall-clock speed.
            startTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Skip and Update can both call this; clearing enabled makes the second call return and
        /// also stops Update.
        /// </summary>
        private void MatchFinish()
        {
            if (!enabled)
                return;

            enabled = false;
            SingletonMonoBehaviour<BackGroundManager>.Instance.OpenBlackScreen(1, () => OnMatchEnd());
        }

        /// <summary>
        /// The top UI state machine gets its main state back only when it has none.
        /// </summary>
        private void OnMatchEnd()
        {
            Module<TimeModule>.Instance.RemoveTimeUpdateLocker(this);
            Module<MapModule>.Instance.MapSelecterSubModule.Enable();
            if (UI_Main.Instance.UITopSSM.currentState == null)
            {
                UI_Main.Instance.UITopSSM.PushState(UI_Main.Instance.UITopSSM.TopMainState);
            }
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
            UI_Main.Instance.SetFacilityUIRootState(true);
            UI_Main.Instance.ShowMainButtomPanel();
            if (SingletonMonoBehaviour<ManagementModule>.Instance)
                SingletonMonoBehaviour<ManagementModule>.Instance.gameObject.SetActive(true);
            OnMatchFinish?.Invoke();
            Singleton<BGMManager>.Instance.PlayInfluenceLevel();
        }

        /// <summary>
        /// Progress is compared unclamped; the clamp applies only to the fill amount.
        /// </summary>
        private void Update()
        {
            if (!court.Game.IsPlaying)
                return;
            float progress = 0;
            switch (previewType)
            {
                case PreviewType.Video:
                    // For example, 9.5 s of a 10 s clip gives 0.95.
                    progress = (float)(videoPreview.time / videoPreview.length);
                    // At frame 299 of 300 progress is forced to 1, so the last frame counts as
                    // done even when time/length falls short of 1.
                    if (videoPreview.frame > 0 && videoPreview.frame + 1 >= (long)videoPreview.frameCount)
                    {
                        progress = 1;
                    }
                    break;
                case PreviewType.Default:
                case PreviewType.Png:
                    // With Duration 5, 2.5 s after StartMatch gives 0.5; a Duration of 0 makes any
                    // elapsed time finish at once.
                    progress = (Time.realtimeSinceStartup - startTime) / previewConfigs[(int)previewType].Duration;
                    break;
            }

            if (progressImg)
            {
                progressImg.fillAmount = Mathf.Clamp01(progress);
            }
            if (progress >= 1)
            { 
                MatchFinish();
            }
        }
        
        
    }

    /// <summary>
    /// Stores the match given to the constructor and exposes it through Match.
    /// </summary>
    public class CustomClubMatchPlanPanel : IClubMatchPlanPanel
    {
        private readonly IClubMatch match;

        public IClubMatch Match => match;

        public CustomClubMatchPlanPanel(IClubMatch match)
        {
            this.match = match;
        }
        
        public void StartMatch(IClubMatch match, Action onClose)
        {

        }
    }
}
