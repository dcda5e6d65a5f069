/*
 * Runs an interactive club match view. SetData binds a court, the rival school and the court's
 * game as IInteractableClubMiniGame. It fills school names, badges, the club's match name and both
 * power scores, then calls the OnSetData hook. Subclasses call StartMatch to start the game and
 * MatchFinish to end it. MatchFinish disables the component and opens a black screen whose
 * callback, OnMatchEnd, raises OnMatchFinish and switches the music. Time updates stay locked from
 * Awake until OnDestroy.
 */
using System;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TimeNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public class InteractableClubMatchPanel : MonoBehaviour,IClubMatchPanel
    {
        public event Action OnMatchFinish;
        protected IClubMatchCourt court;
        protected IInteractableClubMiniGame game;
        protected ClubMatchSchool enemy;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField]private TMP_Text clubName;
        [SerializeField] private TextMeshProUGUI playerSchoolNameText;
        [SerializeField] private TextMeshProUGUI enemySchoolNameText;
        [SerializeField] private SchoolBadgeUIWidget[] playerSchoolIcons;
        [SerializeField] private Image[] enemySchoolIcons;
        [SerializeField] private TextMeshProUGUI playerPowerText;
        [SerializeField] private TextMeshProUGUI enemyPowerText;
        protected virtual void Awake()
        {
            TimeModule.Instance.AddTimeUpdateLocker(this);
        }

        public void SetData(IClubMatchCourt court,ClubMatchSchool enemy)
        {
            this.court = court;
            this.enemy = enemy;
            // Update calls game without a check, so SetData must receive a court whose Game is an
            // IInteractableClubMiniGame before the first frame.
            game = court.Game as IInteractableClubMiniGame;
            game.OnMatchTimeupEvent += OnMatchTimeup;
            var data = OtherForcesModule.Instance.currentForces;
            playerSchoolNameText.text = data.GetforceName;
            enemySchoolNameText.text = enemy.school.name;
            foreach (var playerSchoolIcon in playerSchoolIcons)
            {
                playerSchoolIcon.RefreshUI();
            }

            foreach (var schoolIcon in enemySchoolIcons)
            {
                schoolIcon.sprite = enemy.school.icon;
            }
            clubName.text = court.Club.ClubConfig.GetMatchName();
            if (playerPowerText)
            {
                // Power shown for the player is team 0's score on the court; the rival's is its
                // stored score.
                playerPowerText.text = court.Teams[0].GetScore().ToString();
            }

            if (enemyPowerText)
            {
                enemyPowerText.text = enemy.score.ToString();
            }
            OnSetData();
        }

        protected virtual void OnSetData()
        {
        }

        protected virtual void OnMatchTimeup()
        {
        }

        protected void StartMatch()
        {
            game.StartGame();
        }

        protected void MatchFinish()
        {
            // Disabling the component stops Update, so the game is no longer advanced and the
            // clock stays frozen while the screen fades.
            enabled = false;
            BackGroundManager.Instance.OpenBlackScreen(1,OnMatchEnd);
        }
        
        protected virtual void OnMatchEnd()
        {
            OnMatchFinish?.Invoke();
            BGMManager.Instance.PlayInfluenceLevel();
        }

        protected virtual void Update()
        {
            game.UpdateGame();
            if (!timeText)
            {
                return;
            }

            // Time left is clamped at 0 and shown as whole seconds and hundredths. For example,
            // 7.456 gives left 7 and right 45, shown as 7:45, and 0.05 shows as 0:05. Below 3
            // seconds the text takes the bad colour, and nothing here sets it back.
            var matchTime = Mathf.Max(0, game.MatchTimeLeft);
            var left = (int)matchTime;
            var right = (int)((matchTime - left) * 100);
            timeText.text = string.Format("{0}:{1}", left, right.ToString().PadLeft(2, '0'));
            if (left < 3)
            {
                timeText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }

        protected virtual void OnDestroy()
        {
            TimeModule.Instance.RemoveTimeUpdateLocker(this);
            // game is null if SetData never ran, so the unhook is guarded.
            if (game != null)
            {
                game.OnMatchTimeupEvent -= OnMatchTimeup;
            }
        }
    }
}
