/*
 * Holds the runtime state of one challenge: completed count, level, and a progress range that each
 * subclass supplies. LoadState and SaveState move this state to and from the serializable
 * ChallengeInfoState, with hooks for subclass fields. LoadState and SetLevel both end with
 * OnSetLevel, so level-dependent data is refreshed either way. Setup and Shutdown use IsSetup to
 * skip repeated calls and log exceptions from their hooks instead of rethrowing them. Subclasses
 * report completions through Completed, which raises OnChallengeCompleted.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public sealed class ChallengeInfoState
    {
        public long Id;
        public int Level;
        public int CompletedCount;
        public int CurrentValue;
        public bool received;
    }

    public abstract class ChallengeInfo
    {
        public abstract ChallengeBase Challenge { get; }
        public abstract ChallengeReward Reward { get; }
        public abstract string Name { get; }

        /// <summary>
        /// Raised once per Completed call, however many completions that call adds.
        /// </summary>
        public event Action<ChallengeInfo> OnChallengeCompleted;

        public bool received;

        public abstract void SetChallenge(ChallengeBase challenge);
        protected abstract Vector2Int OnGetProgressRange();

        public bool IsSetup { get; private set; }
        public int Level { get; private set; }

        public long Id => Challenge.Id;
        public bool IsCompleted => CompletedCount > 0;
        public int CompletedCount { get; protected set; }

        public virtual float Priority => 0f;
        public virtual Sprite Icon => Challenge.Icon;


        public virtual void ResetCompletedState()
        {
            CompletedCount = 0;
        }

        public void LoadState(ChallengeInfoState challengeInfoState)
        {
            CompletedCount = challengeInfoState.CompletedCount;
            Level = challengeInfoState.Level;
            OnLoadState(challengeInfoState);
            // Runs after OnLoadState, so level-dependent data such as the cached level config
            // matches the loaded level.
            OnSetLevel();
        }
        
        public void SetLevel(int curLevel)
        {
            Level = curLevel;
            OnSetLevel();
        }

        protected virtual void OnSetLevel()
        {
        }

        public ChallengeInfoState SaveState()
        {
            var state = new ChallengeInfoState();
            state.Id = Id;
            state.CompletedCount = CompletedCount;
            state.Level = Level;
            OnSaveState(state);
            return state;
        }

        public void Setup()
        {
            if (IsSetup)
                return;
            try
            {
                OnSetup();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            // IsSetup becomes true even when OnSetup threw, so a failed setup is not retried and a
            // later Shutdown still runs OnShutdown.
            IsSetup = true;
        }

        public void Shutdown()
        {
            if (!IsSetup)
                return;

            try
            {
                OnShutdown();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            IsSetup = false;
        }

        protected void Completed(int count)
        {
            // count can exceed one when a single update covers several target multiples.
            CompletedCount += count;
            OnChallengeCompleted?.Invoke(this);
        }

        public Vector2Int GetProgressRange()
        {
            return OnGetProgressRange();
        }

        public float GetProgress()
        {
            var progressRange = OnGetProgressRange();
            var maxValue = progressRange.y;
            // A zero or negative maximum returns 0 instead of dividing. For example, range (3,4)
            // gives 0.75 and (6,4) clamps to 1.
            if (maxValue <= 0)
                return 0f;
            return Mathf.Clamp01((float)progressRange.x / maxValue);
        }

        public virtual bool IsPercentage => false;

        protected virtual void OnLoadState(ChallengeInfoState challengeInfoState)
        {
        }

        protected virtual void OnSaveState(ChallengeInfoState challengeInfoState)
        {
        }

        protected virtual void OnSetup()
        {
        }

        protected virtual void OnShutdown()
        {
        }

        protected void NotifyChallengeStateChanged()
        {
        }
    }

    public abstract class ChallengeInfo<TChallenge> : ChallengeInfo where TChallenge : ChallengeBase
    {
        protected TChallenge challenge;
        public sealed override ChallengeBase Challenge => challenge;
        public TChallenge GenericChallenge => challenge;

        public sealed override void SetChallenge(ChallengeBase challenge)
        {
            // The as cast leaves challenge null when the definition is not a TChallenge.
            this.challenge = challenge as TChallenge;
            OnSetChallenge();
        }

        protected virtual void OnSetChallenge()
        {
        }
    }
}
