/*
 * Builds the club-match inspector UI. On Awake, ClubMatchInspector creates one dispatch button per
 * unlocked club. SetTarget then fills the spot icon, title and message from the selected
 * BigMapClubMatchSpot and passes that spot and its level to every button. ClubSchoolUIElement
 * shows one school's name, score, national rank and strategy. For the player's school it reads the
 * club's total power and, while a court is set, refreshes score and strategy from that court every
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Zennerix.DispatchSystem
{
    public class ClubSchoolUIElement : MonoBehaviour
    {
        public Image icon;
        public SchoolBadgeUIWidget badge;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI scoreText;

        public Image rankIcon;
        public TextMeshProUGUI spotRankText;

        public Image strategyIcon;
        public TextMeshProUGUI strategyText;

        public Toggle toggle;
        public Button button;
        public GameObject toggleStateGO;

        public ClubMatchSchool school { get; private set; }
        private IClubCourt court;
        
        /// <summary>
        /// Stores school and court before the null-school early return, so Update and SetStrategy
        /// still see them even when the texts stay unfilled.
        /// </summary>
        public void SetData(ClubMatchSchool school,IClubCourt court)
        {
            this.school = school;
            this.court = court;
            if (school.school == null)
            {
                return;
            }
            
            nameText.text = school.school.name;
            toggle.isOn = false;
            
            int score = school.score;

            IClubStrategyRuntime strategyRuntime;

            if (school.isPlayer)
            {
                var club = school.Spot.Club;
                score = club.totalPower;
                badge.RefreshUI();
                // Null-conditional chain: a missing widget, strongest court or strategy category
                // gives a null runtime, which SetStrategy tests with IsNull.
                strategyRuntime = club.ClubWidget?.MaxPowerCourt?.StrategyCategoryRuntime?.GetStrategyRuntime();
            }
            else
            {
                // Non-player schools show a plain icon sprite instead of the badge, so the badge
                // component is destroyed here.
                Destroy(badge);
                icon.sprite = school.school.icon;
                strategyRuntime = school.StrategyRuntime;
            }

            SetStrategy(strategyRuntime);
            
            // 比分
            scoreText.text = score.ToString();
            
            // 全国排名
            spotRankText.text = school.rankToDisplay.ToString();
            // The cup icon only shows for rank 0, while the text uses rankToDisplay.
            rankIcon.gameObject.SetActive(school.rank == 0);
            rankIcon.sprite = school.Spot.SpotConfig.cupIcon;
        }

        private void Update()
        {
            toggleStateGO.SetActive(toggle.isOn);
            // Only the player's row tracks a live court. Its score comes from the first team in
            // court.Teams, replacing the totalPower value set in SetData.
            if (court != null && school.isPlayer)
            {
                // 刷新比分
                scoreText.text = court.Teams[0].GetScore().ToString();
                SetStrategy(court.StrategyCategoryRuntime.GetStrategyRuntime());
            }
        }

        private void SetStrategy(IClubStrategyRuntime strategyRuntime)
        {
            // Player rows with no strategy show a localized no-team label, and other schools get
            // an empty label; both hide the icon.
            if (strategyRuntime.IsNull())
            {
                if (school.isPlayer)
                {
                    strategyText.text = Framework.I18nMgr.GetText("暂无队伍");
                    strategyIcon.gameObject.SetActive(false);
                }
                else
                {
                    strategyText.text = "";
                    strategyIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                strategyIcon.gameObject.SetActive(true);
                strategyText.text = strategyRuntime.Name;
                strategyIcon.sprite = strategyRuntime.Icon;
            }
        }
    }

    public class ClubMatchInspector : DispatchInspectorBase
    {
        public Transform clubRoot;

        public Image spotIcon;
        public TextMeshProUGUI spotText;

        private readonly List<ClubMatchDispatchButton> buttons = new();
        private BigMapClubMatchSpot currentMapSpot;

        private ClubModule module => Module<ClubModule>.Instance;
        
        protected override void Awake()
        {
            base.Awake();
            Helpers.DestroyAllChild(clubRoot);

            // Only clubs whose config is unlocked get a button. Buttons are built once here and
            // reused across SetTarget calls.
            foreach (var club in module.ClubDict.Values.Where(t => t.ClubConfig.Unlock))
            {
                var element = ObjectTable.GetUIDataInstanceComponment<ClubMatchDispatchButton>("", UILayer.MiddleUI, clubRoot);
                element.SetClub(club);
                buttons.Add(element);
            }
        }

        public override void SetTarget( object target )
        {
            currentMapSpot = target as BigMapClubMatchSpot;

            // Without a spot or an active event, the panel keeps whatever it showed before.
            if (!currentMapSpot || !currentMapSpot.CurrentEvent)
                return;

            SetDispatchTarget(currentMapSpot);
            post.sprite = currentMapSpot.CurrentEvent.Post;
            DispatchMessage.text = currentMapSpot.CurrentEvent.GetDispatchMessage();

            // The spot's level doubles as the index into the module's matchSpots config.
            var config = module.config.matchSpots[currentMapSpot.level];
            spotIcon.sprite = config.icon;
            spotText.text = Framework.I18nMgr.GetFormartText("key承办x比赛", "承办{0}比赛", config.nameI18n.GetText());

            foreach (var but in buttons)
                but.SetSpot(currentMapSpot, currentMapSpot.level);
        }
    }
}
