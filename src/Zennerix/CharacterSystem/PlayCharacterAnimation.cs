/*
 * A serializable clip that starts an animation on a character entity by writing its animation id
 * and speed and switching it to auto-update mode. The animation table comes from an override
 * config or, failing that, the shared character config.
 */
using ProjectSchoolNs.CharacterNs.AnimationNs;

namespace Zennerix.CharacterSystem
{
    using System;
    using UnityEngine;

    [Serializable]
    public struct PlayCharacterAnimation : ICharacterAnimationClip
    {
        public int Animation;
        public CharacterAnimationConfig overWrideConfig;
        public bool UseRootMotion;
        public float Speed;
        public bool reverse;
        public float Offset;
        public CharacterAnimationConfig config 
        {
            get
            {
                // A null override falls back to the character config held by ResourcesLoader, so
                // animationConfig still resolves.
                if (overWrideConfig == null)
                {
                    return ResourcesLoader.characterConfig.characterAnimationConfig;
                }
                return overWrideConfig;
            }
        }

        public CharacterAnimationConfig.AnimationBlock animationConfig { get { return config.GetAnimation(Animation); } }

        public void Play(CharacterEntity entity)
        {
            entity.animationMode = AnimationMode.AutoUpdate;
            entity.animationID = Animation;
            entity.animationSpeed = Speed;
            // Entities flagged isDio take their start stamp from unscaled time, so it is
            // unaffected by Time.timeScale; all others use scaled game time.
            if (entity.isDio)
            {
                entity.animationStarttime = Time.unscaledTime;
            }
            else
            {
                entity.animationStarttime = Time.time;
            }
        }
    }
}
