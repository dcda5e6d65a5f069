/*
 * Fills a club's info widget: level icon, spot and rank text, three auto toggles that write
 * straight back into the ClubWidget, and one formation element per court. Buttons open the
 * milestone panel, the training panel, the music editor and the external site picker, and each
 * handler except the music editor's reads the ClubWidget stored by SetData, so SetData must run
 * first. SetData subscribes to onCourtsChanged so the formation list is rebuilt whenever courts
 * change, and OnDisable drops that subscription.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.MusicEditorNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public class ClubWidgetUIV2 : MonoBehaviour
    {
        [SerializeField]
        private Button MileStoneButton;
        [SerializeField]
        private Button levelButton;
        [SerializeField]
        private Button trainPlanButton;
        [SerializeField]
        private Button editMusicButton;
        [SerializeField]
        private Button AddExternalSite;
        /// <summary>
        /// One entry per club id; SetData activates only the entries whose id matches the shown
        /// club.
        /// </summary>
        [SerializeField]
        private State[] states;
        [SerializeField]
        private Image levelIcon;
        [SerializeField]
        private Image spotIcon;
        [SerializeField]
        private TextMeshProUGUI spotRankText;
        [SerializeField]
        private SimpleToggleOrgWidgetUI autoJoinToggle;
        [SerializeField]
        private SimpleToggleOrgWidgetUI autoFillPlanToggle;
        [SerializeField]
        private SimpleToggleOrgWidgetUI autoManagerToggle;
        [SerializeField]
        private RectTransform formationContainer;
        [SerializeField]
        private ClubFormationUIElement formationElementPrefab;
        
        /// <summary>
        /// Created on the first refresh and reused afterwards.
        /// </summary>
        private SimpleElementContainer<ClubFormationUIElement> formationElementPool;
        private ChooseFurnitureMessageBox selectBox;

        public ClubWidget ClubWidget { get; private set; }

        private void Awake()
        {
            // The milestone and level buttons open the same panel.
            MileStoneButton.onClick.AddListener(OpenClubMileStone);
            levelButton.onClick.AddListener(OpenClubMileStone);
            trainPlanButton.onClick.AddListener(OpenTrainPanel);
            // The music button is optional and only wired when assigned.
            if (editMusicButton)
            {
                editMusicButton.onClick.AddListener(OnClickEditMusic);
            }
            AddExternalSite.onClick.AddListener(OpenExternalSiteSelectBox);
        }

        public void OpenExternalSiteSelectBox()
        {
            ClubSelectSiteUtility.SetData(ClubWidget);
        }

        private void OnClickEditMusic()
        {
            Module<MusicEditorModule>.Instance.SelectMusicList();
        }
        
        public void SetData(ClubWidget clubWidget)
        {
            ClubWidget = clubWidget;
            var club = clubWidget.Club;
            // club.Level indexes levelIcons directly, so every reachable level needs an entry in
            // that array.
            levelIcon.sprite = Module<ClubModule>.Instance.config.levelIcons[club.Level];
            var player = club.player;
            spotIcon.sprite = player.Spot.SpotConfig.icon;
            // The localized spot name and the rank text are joined with no separator.
            spotRankText.text = player.Spot.SpotConfig.nameI18n.GetText() + TextTable.GetRankText(player.rankToDisplay);
            // Each toggle callback writes its new value into the clubWidget passed to this call.
            autoJoinToggle.SetData(Framework.I18nMgr.GetText("自动加入社团成员"), clubWidget.AutoRecruit, b =>
            {
                clubWidget.AutoRecruit = b;
            });
            autoManagerToggle.SetData(Framework.I18nMgr.GetText("自动选择社长"), clubWidget.AutoSelectCaptain, b =>
            {
                clubWidget.AutoSelectCaptain = b;
            });
            autoFillPlanToggle.SetData(Framework.I18nMgr.GetText("自动填充训练安排"), clubWidget.AutoFillPoint, b =>
            {
                clubWidget.AutoFillPoint = b;
            });
            RefreshCourt();
            // Entries with no GameObject are skipped.
            foreach (var state in states)
            {
                if (state.Go)
                {
                    state.Go.SetActive(state.ClubId == clubWidget.ClubConfig.id);
                }
            }
            
            // Removing before adding keeps a single handler when SetData runs again on the same
            // widget.
            clubWidget.onCourtsChanged -= RefreshCourt;
            clubWidget.onCourtsChanged += RefreshCourt;
        }

        /// <summary>
        /// Re-enabling does not restore the subscription; only another SetData does.
        /// </summary>
        private void OnDisable()
        {
            if (ClubWidget != null)
                ClubWidget.onCourtsChanged -= RefreshCourt;
        }

        /// <summary>
        /// On the first call any children already in the container are destroyed, and the pool is
        /// built to instantiate the prefab under that container.
        /// </summary>
        private void RefreshCourt()
        {
            if (formationElementPool == null)
            {
                Helpers.DestroyAllChild(formationContainer);
                formationElementPool = new SimpleElementContainer<ClubFormationUIElement>(() => Instantiate(formationElementPrefab, formationContainer));
            }
            using (var initElement = formationElementPool.InitVisibleElementByScope())
            {
                // Takes one pooled element per court inside the scope, which is disposed when the
                // using block ends.
                foreach (var court in ClubWidget.Courts)
                {
                    var element = initElement.TakeOne(true);
                    element.SetData(court);
                }
            }
        }
        
        [Serializable]
        private class State
        {
            [ClubConfigSelector] public long ClubId;
            public GameObject Go;
        }

        /// <summary>
        /// Clears every open UI state first, then pushes the milestone panel and points it at this
        /// club's organization.
        /// </summary>
        private void OpenClubMileStone()
        {
            UI_Main.Instance.PopAllStates();
            var panel = ObjectTable.GetUIDataInstanceComponment<ClubMileStonePanel>("", UILayer.TopUI);
            UI_Main.Instance.PushState(panel);
            panel.SelectClub(ClubWidget.organization);
        }
        
        /// <summary>
        /// Hands the widget's club to the main UI's training panel.
        /// </summary>
        private void OpenTrainPanel()
        {
            var club = ClubWidget.Club;
            UI_Main.Instance.OpenClubTrainPanel(club);
        }
    }
}
