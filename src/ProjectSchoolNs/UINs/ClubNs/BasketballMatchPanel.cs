/*
 * Drives the basketball match overlay through a chain of tweens: setting data shows the start
 * tween, its arrival swaps in the progress tween, that arrival starts the match, and on timeup the
 * end tween is shown and its arrival finishes the match. The cheer button pulses, may buff each
 * first-team student, and counts rapid taps to reveal a second cheer button. Every frame Update
 * polls both team scores, replays a pulse tween for a side whose score changed since the previous
 * frame, and rewrites both score texts.
 */
using System;
using FMODUnity;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;
using UnityExtensions.Tween;
using Random = UnityEngine.Random;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public class BasketballMatchPanel : InteractableClubMatchPanel
    {
        [SerializeField]
        TweenPlayer startTween;
        [SerializeField]
        [EventRef]
        string battleStartEvent;
        [SerializeField]
        TweenPlayer progressTween;
        [SerializeField]
        TweenPlayer endTween;
        
        [SerializeField]
        TextMeshProUGUI playerScoreText;
        [SerializeField]
        TextMeshProUGUI enemyScoreText;
        [SerializeField]
        TweenPlayer playerScoreTextTween, enemyScoreTextTween;

        [SerializeField]
        Button btn_cheer;
        [SerializeField]
        TweenPlayer btn_cheerTween;
        [SerializeField]
        GameObject btn_firecheer;
        [BuffSelecter] [SerializeField]
        long cheerEffect;
        /// <summary>
        /// Chance per tap that each student gets the buff, compared against Random.Range(0f, 1f);
        /// with 0.3 each student is buffed on roughly three taps in ten.
        /// </summary>
        [SerializeField]float p;

        /// <summary>
        /// Start of the current tap burst and the taps counted in it.
        /// </summary>
        float CheerstartTime;
        int count;
        
        private int playerOldScore;

        private int targetOldScore;
        
        /// <summary>
        /// These forward-arrival handlers set the order start, progress, StartMatch, then
        /// MatchFinish once the end tween is shown.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            startTween.onForwardArrived += OnStartPlayed;
            progressTween.onForwardArrived += StartMatch;
            endTween.onForwardArrived += MatchFinish;
            btn_cheer.onClick.AddListener(Cheer);
        }

        /// <summary>
        /// Eleven taps within five seconds of the burst's first tap make count 11 and reveal the
        /// fire-cheer button.
        /// </summary>
        void Cheer()
        {
            if (count == 0)
            {
                CheerstartTime = Time.unscaledTime;
            }
            count++;
            btn_firecheer.SetActive(count > 10 && btn_firecheer);
            // The window is checked after the button state is set, so a late tap still counts
            // before count resets; the next tap then opens a new window.
            if (Time.unscaledTime - CheerstartTime > 5)
                count = 0;

            // Rewinding to 0 makes the press pulse replay from the start on every tap, even
            // mid-animation.
            btn_cheerTween.normalizedTime = 0;
            btn_cheerTween.SetForwardDirectionAndEnabled();
            
            foreach(var student in court.Teams[0].students){
                if (student != null && Random.Range(0f, 1f) < p)
                {
                    student.CharacterEntity.AddBuff(cheerEffect);
                }
            }
        }

        protected override void OnSetData()
        {
            base.OnSetData();
            startTween.gameObject.SetActive(true);
            Singleton<AudioManager>.Instance.PlayOneShot(battleStartEvent);
        }
        
        void OnStartPlayed()
        {
            startTween.gameObject.SetActive(false);
            progressTween.gameObject.SetActive(true);
        }

        /// <summary>
        /// Mutes the gameplay music and shows the end tween, whose arrival calls MatchFinish.
        /// </summary>
        protected override void OnMatchTimeup()
        {
            base.OnMatchTimeup();
            Singleton<BGMManager>.Instance.PlayGamePlayMute();
            endTween.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// The old score is compared before it is overwritten, so a jump such as 4 to 6 pulses
        /// once; both old scores start at 0, so a nonzero score on the first frame also pulses.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (playerOldScore != game.TeamA.Score && playerScoreTextTween)
            {
                playerScoreTextTween.normalizedTime = 0;
                playerScoreTextTween.SetForwardDirectionAndEnabled();
            }
            if (targetOldScore != game.TeamB.Score && enemyScoreTextTween)
            {
                enemyScoreTextTween.normalizedTime = 0;
                enemyScoreTextTween.SetForwardDirectionAndEnabled();
            }
            playerOldScore = game.TeamA.Score;
            targetOldScore = game.TeamB.Score;
            playerScoreText.text = game.TeamA.Score.ToString();
            enemyScoreText.text = game.TeamB.Score.ToString();
        }
    }
}
