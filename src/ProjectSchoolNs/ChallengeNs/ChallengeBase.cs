/*
 * Defines the serialized challenge definition and how it creates its runtime info object. The
 * generic subclass constructs a new TInfo and binds it to this definition through SetChallenge. It
 * then runs the OnCreateInfo hook and returns the info through CreateInfo. IsValid accepts every
 * level unless a subclass overrides it.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    [I18nText]
    public abstract class ChallengeBase
    {
        [UniqueId] public long Id;
        public Sprite Icon;
        public Color Color;

        protected abstract ChallengeInfo OnCreateInfo();

        public ChallengeInfo CreateInfo()
        {
            var challengeInfo = OnCreateInfo();
            if (challengeInfo == null)
                return null;
            return challengeInfo;
        }

        public virtual bool IsValid(int level)
        {
            return true;
        }
    }

    [Serializable]
    public abstract class ChallengeBase<TInfo> : ChallengeBase where TInfo : ChallengeInfo, new()
    {
        protected sealed override ChallengeInfo OnCreateInfo()
        {
            var info = new TInfo();
            // Binding comes first, so the OnCreateInfo hook can already use the challenge.
            info.SetChallenge(this);
            OnCreateInfo(info);
            return info;
        }

        protected virtual void OnCreateInfo(TInfo info)
        {
        }
    }
}
