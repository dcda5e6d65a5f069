/*
 * Drives the screen for a music club match in three stages. A start tween plays first, then an
 * in-game tween whose end switches to Playing and starts the match. During play, Update turns
 * elapsed time and team A's score into a stepped heat meter. At time-up, a black-screen fade swaps
 * in a judgment cutscene whose character tracks are muted to match three shuffled judge votes
 * derived from the score. Update then reveals each vote at its hand-up time, fills the two score
 * bars and finishes the match once all three votes are in. A cheer button can randomly buff the
 * player's students.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.MusicClubNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;
using Slider = UnityEngine.UI.Slider;

namespace ProjectSchoolNs.UINs.ClubNs
{
    public class MusicMatchPanel : InteractableClubMatchPanel
    {
        [SerializeField]
        private TweenPlayer startTween;
        [SerializeField]
        [FMODUnity.EventRef]
        private string battleStartEvent;

        enum State
        {
            NotStart,
            Playing,
            Judgment
        }

        [SerializeField]
        private TweenPlayer inGameTween,hotTween;

        [SerializeField]
        private float startHotTime, endHotTime;
        [SerializeField]
        private int splitCount;
        [SerializeField]
        private float scoreSpeedTime;
        [SerializeField]
        private AnimationCurve[] curves;
        [SerializeField]
        private AnimationCurve scoreCurve;
        [SerializeField]
        private SampleSlider hotSlider;
        [SerializeField]
        private TMPro.TMP_Text hotTxt, matchingTxt;
        [SerializeField]
        private TweenPlayer judgmentTween;
        [SerializeField]
        private float delayPlayTime;
        [SerializeField]
        private float scoreLerpTime;
        [SerializeField]
        private AnimationCurve scoreLerpCurve;
        [SerializeField]
        private float delayEndTime;
        [SerializeField]
        private Slider playerScoreSlider, enemyScoreSlider;
        [SerializeField]
        private TweenPlayer endTween;

        [SerializeField]
        private Button btn_cheer;
        [SerializeField]
        private TweenPlayer btn_cheerTween;
        [SerializeField]
        private GameObject btn_firecheer;

        [BuffSelecter]
        [SerializeField]
        private long cheerEffect;
        [SerializeField]
        private float p;

        /// <summary>
        /// 音游
        /// </summary>
        private MusicClubMiniGame musicGame;

        private EventCircle.EventCircleInstanceV2 jugementEC;

        [SerializeField]
        private float[] judgmentHandUpTimes;

        State state;

        protected override void Awake()
        {
            base.Awake();

            // These arrival callbacks chain the stages: start tween, then in-game tween, then the
            // match itself.
            startTween.onForwardArrived += OnStartPlayed;
            inGameTween.onForwardArrived += OnInGamePlayed;
            judgmentTween.onForwardArrived += OnJudgmentPlayed;

            var other = Module<OtherForcesModule>.Instance.currentForces;

            matchingTxt.text = Framework.I18nMgr.GetFormartText("X演出中", "<color=#C85AB4>{0}</color>正在演出中",
                other.GetforceName);

            btn_cheer.onClick.AddListener(Cheer);
        }
        private float CheerstartTime;
        private int count = 0;

        /// <summary>
        /// A streak starts on the first press and resets on a press that comes more than 5 seconds
        /// after that start. Example: an 11th press inside the window shows the fire cheer.
        /// </summary>
        private void Cheer()
        {
            if (count == 0)
            {
                CheerstartTime = Time.unscaledTime;
            }
            count++;
            btn_firecheer.SetActive(count > 10 && btn_firecheer);
            if (Time.unscaledTime - CheerstartTime > 5f)
            {
                count = 0;
            }

            btn_cheerTween.normalizedTime = 0;
            btn_cheerTween.SetForwardDirectionAndEnabled();
            // Each non-null student of the first team independently gets the cheer buff with
            // probability p on every press.
            foreach (var item in court.Teams[0].students)
            {
                if (item != null && UnityEngine.Random.Range(0f, 1f) < p)
                {
                    item.CharacterEntity.AddBuff(cheerEffect, -1);
                }
            }

        }

        private void OnInGamePlayed()
        {
            state = State.Playing;
            StartMatch();
        }

        protected override void OnSetData()
        {
            base.OnSetData();

            musicGame = game as MusicClubMiniGame;

            // Assumes the bound game is a MusicClubMiniGame; its judgment cutscene is cached here
            // for use at time-up.
            jugementEC = musicGame.JugementEC;

            startTween.gameObject.SetActive(true);

            Singleton<AudioManager>.Instance.PlayOneShot(battleStartEvent);
        }

        private void OnStartPlayed()
        {
            startTween.gameObject.SetActive(false);

            hotSlider.value = 0;
            hotTxt.text = 0.ToString();

            inGameTween.gameObject.SetActive(true);
        }

        protected override void OnMatchTimeup()
        {
            base.OnMatchTimeup();

            Singleton<BGMManager>.Instance.PlayGamePlayMute();

            // The scene swap happens behind a half-second fade, which opens again only after the
            // tracks are muted and the timeline evaluated.
            SingletonMonoBehaviour<BackGroundManager>.Instance.OpenBlackScreen(0.5f,
                () =>
                {
                    inGameTween.gameObject.SetActive(false);
                    jugementEC.gameObject.SetActive(true);

                    Module<CutsceneModule>.Instance.CutsceneCameraControl.CinemachineBrain.enabled = false;
                    Module<CutsceneModule>.Instance.CutsceneCameraControl.CinemachineBrain.enabled = true;

                    jugementEC.BindingActor();

                    var timelineAsset = jugementEC.director.playableAsset as UnityEngine.Timeline.TimelineAsset;

                    // Character tracks are collected in timeline order, and the muting below
                    // relies on that order.
                    characterTracks = new List<CharacterTrack>();

                    foreach (var item in timelineAsset.GetOutputTracks())
                    {
                        if (item is CharacterTrack track)
                        {
                            characterTracks.Add(track);
                        }
                    }

                    hs = new List<bool>(3);
                    // A true vote goes to team A. Example: 5 to 3 gives true, true, false, a 2 to
                    // 1 split; 5 to 0 gives three trues. A losing team A with a nonzero score
                    // still gets one vote.
                    var a = game.TeamA.Score;
                    var b = game.TeamB.Score;
                    if (a > b)
                    {
                        hs.Add(true);
                        hs.Add(true);
                        // Ties add no votes, but never get here: a tied match runs on past its
                        // time until a team leads.
                        hs.Add(b == 0);
                    }
                    else if (b > a)
                    {
                        hs.Add(false);
                        hs.Add(false);
                        hs.Add(a != 0);
                    }

                    // Shuffled so the dissenting judge is not always the same one.
                    CollectionUtility.RandomSort(hs);

                    // Tracks come in groups of four per judge: the first two play when that judge
                    // votes for team A, the last two when the vote goes to team B. Example: i = 6
                    // is group 1 with isA 1, so it plays only if hs[1] is false. Three votes cover
                    // at most twelve tracks.
                    for (int i = 0; i < characterTracks.Count; i++)
                    {
                        int group = i / 4;
                        int isA = (i % 4) / 2;
                        characterTracks[i].muted = (isA == 0) != hs[group];
                    }

                    state = State.Judgment;

                    Module<CharacterModule>.Instance.CharacterBehaviourSubModule.LogicLock.ResetLock();
                    // Evaluating poses the timeline at its current time, so the first frame is in
                    // place before the fade opens and Play starts.
                    jugementEC.director.Evaluate();
                    SingletonMonoBehaviour<BackGroundManager>.Instance.CloseBlackScreen(0.5f, () =>
                    {
                        jugementEC.Play();
                        judgmentTween.gameObject.SetActive(true);
                    });
                });
        }

        int lastGameStep;

        float curScoreLerpTime;
        float curScore;

        int judgmentState = 0;
        float judgmentTime;
        float curScoreStartLerpTime, lpValue, leValue;
        bool pUpdate, eUpdate;
        float pValue, eValue;

        private void OnJudgmentPlayed()
        {

        }

        List<CharacterTrack> characterTracks;
        List<bool> hs;


        protected override void Update()
        {
            base.Update();
            switch (state)
            {
                case State.Playing:
                    var gameTotalTime = game.Club.ClubConfig.matchDuration;
                    var gameTimeLeft = game.Club.ClubConfig.matchDuration - game.MatchTimeLeft;
                    // Elapsed time is the duration minus MatchTimeLeft. Example: duration 60,
                    // startHotTime 5, endHotTime 10 and splitCount 5 give 50 seconds in 10-second
                    // steps; 27 seconds elapsed is matchTime 22 and step 2.
                    var matchTime = gameTimeLeft - startHotTime;
                    var accumulationDuration = gameTotalTime - endHotTime;

                    var hotTimeNormal = Mathf.Clamp01(matchTime / accumulationDuration);
                    var splitIndex = (int)(matchTime /
                                            (accumulationDuration / splitCount));
                    // Each new step replays the heat tween and restarts the easing clock used
                    // below.
                    if (lastGameStep != splitIndex)
                    {
                        hotTween.PlayForwardFromStart();
                        curScoreLerpTime = Time.unscaledTime;
                    }
                    lastGameStep = splitIndex;

                    // The target heat is the first curve sampled at the step's fraction, scaled by
                    // team A's score, so it changes only at step boundaries.
                    var callHotValue = curves[0].Evaluate((float)splitIndex / splitCount) * game.TeamA.Score;


                    // Steps at or below 0 leave the meter at the zero set in OnStartPlayed.
                    if (lastGameStep > 0)
                    {
                        float t = (Time.unscaledTime - curScoreLerpTime) / scoreSpeedTime;

                        // Lerping from the current value each frame makes the meter ease toward
                        // the target; the slider treats 100 as full.
                        curScore = Mathf.Lerp(curScore, callHotValue, scoreCurve.Evaluate(t));

                        hotSlider.value = Mathf.Clamp01(curScore / 100f);
                        hotTxt.text = ((int)curScore).ToString();
                    }
                    break;
                case State.Judgment:
                    // The judgment stage first waits delayPlayTime, counting the field itself
                    // down.
                    if (delayPlayTime > 0)
                    {
                        delayPlayTime -= Time.unscaledDeltaTime;
                        break;
                    }

                    {
                        var lastJudgmentTime = judgmentTime;

                        judgmentTime += Time.unscaledDeltaTime;

                        for (int i = 0; i < judgmentHandUpTimes.Length; i++)
                        {
                            // A hand-up fires on the frame in which judgmentTime crosses its mark,
                            // so each mark fires once.
                            if (lastJudgmentTime < judgmentHandUpTimes[i] && judgmentTime >= judgmentHandUpTimes[i])
                            {
                                judgmentState = i + 1;

                                curScoreStartLerpTime = Time.unscaledTime;

                                lpValue = pValue;
                                leValue = eValue;
                                pUpdate = false;

                                eUpdate = false;

                                // Judges reveal the shuffled votes in reverse order. The switch
                                // covers indices 0 to 2 only, so judgmentHandUpTimes is expected
                                // to hold three times.
                                var t = hs[i switch { 0 => 2, 1 => 1, 2 => 0 }];

                                if (t)
                                {
                                    // Each vote adds 0.333 to one bar, so a unanimous result
                                    // nearly fills it.
                                    pValue += 0.333f;
                                    pUpdate = true;
                                    Singleton<AudioManager>.Instance.PlayOneShot("event:/Mini-Games/ReferyPositive");

                                }
                                else
                                {
                                    eValue += 0.333f;
                                    eUpdate = true;
                                    Singleton<AudioManager>.Instance.PlayOneShot("event:/Mini-Games/ReferyNegative");
                                }
                            }
                        }

                        // The bars ease from their values at the last hand-up, and only the side
                        // that just got a vote moves.
                        float scoreT = (Time.unscaledTime - curScoreStartLerpTime) / scoreLerpTime;

                        if (pUpdate)
                        {
                            playerScoreSlider.value = Mathf.Lerp(lpValue, pValue, scoreLerpCurve.Evaluate(scoreT));
                        }
                        if (eUpdate)
                        {
                            enemyScoreSlider.value = Mathf.Lerp(leValue, eValue, scoreLerpCurve.Evaluate(scoreT));
                        }

                        // Finishes once the third vote is shown and delayEndTime has passed since
                        // it; disabling the panel stops Update from finishing a second time.
                        if (judgmentState >= 3 && Time.unscaledTime - curScoreStartLerpTime > delayEndTime)
                        {
                            enabled = false;
                            MatchFinish();
                        }
                    }
                    break;
            }
        }

        protected override void OnMatchEnd()
        {
            // Stopping the cutscene is guarded so that a failure is logged and base.OnMatchEnd
            // still runs.
            try
            {
                if (jugementEC)
                {
                    jugementEC.Stop();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            base.OnMatchEnd();

        }
    }
}
