/*
 * ScriptableObject asset that holds basketball tuning. It stores the ball item id, the enemy
 * display config used in matches, per-state animation and ball-flight settings, push, run, rob and
 * pass parameters, and FMOD event paths. BasketballClubMiniGame indexes the state settings by
 * state, and BasketballPlayer reads the numbers and plays the events.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Zennerix.CharacterSystem;
using FrameworkNs;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using Random = UnityEngine.Random;
using UnityExtensions.Tween;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ActorFinder;
using FMODUnity;
using UnityEngine.Jobs;
namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    [CreateAssetMenu(menuName = "DataTable/MiniGame/BasketballGameConfig", fileName = "BasketballGameConfig")]
    public class BasketballGameConfig : ClubMiniGameConfig
    {
        [ItemSelector]
        public long BallItemId;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("groupAGen")]
        public MassesConfig EnemyDisplayConfig;
        [Space]
        public StateConfig[] states;
        /// <summary>
        /// Also sets the defending gap, since players use pushDistance + 0.2 as defendDistance.
        /// </summary>
        [Space]
        public float pushDistance = 1;
        public float pushPower = 1;
        public float runSpeed = 4;
        /// <summary>
        /// Per attempt, multiplied by the team's success chance; a player's attempts are at least
        /// one second apart through the action cooldown.
        /// </summary>
        public float robChance = 0.1f;
        [Space]
        public float minPassDistance = 3;
        public float passChance = 0.5f;
        /// <summary>
        /// Radius of the random offset around a player's strategy position; each player re-rolls it
        /// about once every 31 frames.
        /// </summary>
        public float attackPosRandomRange = 1;
        /// <summary>
        /// A holdable ball within this distance of a player is taken by that player.
        /// </summary>
        public float maxHoldBallDistance = 0.2f;
        [EventRef] public string BB_Crowd_Possitive = "event:/Mini-Games/Basketball/BB_Crowd_Possitive";
        [EventRef] public string BB_Crowd_Negative = "event:/Mini-Games/Basketball/BB_Crowd_Negative";
        [EventRef] public string BB_Pass = "event:/Mini-Games/Basketball/BB_Pass";
        [EventRef] public string BB_Goal_Net = "event:/Mini-Games/Basketball/BB_Gaol_Net";
        [EventRef] public string BB_Ball_Bounce = "event:/Mini-Games/Basketball/BB_Pass";
        [EventRef] public string BB_GetScore = "event:/Mini-Games/Basketball/BB_GetScore";
        [EventRef] public string BB_Border = "event:/Mini-Games/Basketball/BB_Border";
        [EventRef] public string BB_TakeTheBall = "event:/Mini-Games/Basketball/BB_TakeTheBall";
        [EventRef] public string BB_Toulan = "event:/Mini-Games/Basketball/BB_Toulan";
        /// <summary>
        /// Settings for one State; animations[0] sets the durations, and UpdateAnim picks an entry
        /// by player index modulo the count, so each state needs at least one animation.
        /// </summary>
        [Serializable]
        public class StateConfig
        {
            public BasketballPlayer.State state;
            public PlayCharacterAnimation[] animations;
            public bool waitAnimationEnd;
            /// <summary>
            /// Time into the animation, at speed 1, at which the ball is released.
            /// </summary>
            [SerializeField] float effectStartTime;
            /// <summary>
            /// Height offset along a pass or shot flight; only flights that have it fire
            /// onReachTarget.
            /// </summary>
            public AnimationCurve ballYCurve;
            /// <summary>
            /// Scaled by playback speed: effectStartTime 0.6 at Speed 1.5 gives a 0.4 s delay.
            /// </summary>
            public float GetEffectStartTime() => effectStartTime / animations[0].Speed;
        }
    }
}
