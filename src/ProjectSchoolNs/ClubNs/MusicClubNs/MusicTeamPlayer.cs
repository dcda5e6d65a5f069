/*
 * Drives one actor's performance in the music mini-game. At construction it picks the slot's
 * animation: a random entry when the slot lists animations, otherwise the single Animation. Start
 * records the start time on the clock the game type uses. Update does nothing until the actor
 * agent is waiting or unknown. The first ready Update equips the slot's hold items, and later ones
 * set the animation key from elapsed time. End removes the items it added.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.GameItemNs;
using Zennerix.GameItemSystem;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    /// <summary>
    /// 音乐小游戏使用的表演工具
    /// </summary>
    public class MusicTeamPlayer
    {
        /// <summary>
        /// Unknown is idle and Update ignores it, Start is set by Start(), and Playing follows on
        /// the first ready Update.
        /// </summary>
        private enum State
        {
            Unknown,
            Start,
            Playing
        }

        private MusicClubMiniGame game;
        private MusicMiniGameTeam team;
        private ActorFinder.ActorCharacterAgent agent;
        private MemberSlot memberSlot;
        private State state = State.Unknown;
        /// <summary>
        /// Measured on the same clock that Update reads, so their difference is the elapsed play
        /// time.
        /// </summary>
        private float startTime;
        private CharacterEntity characterEntity;
        private PlayCharacterAnimation anim;
        /// <summary>
        /// Only instances that were actually added are kept here, so End removes exactly those.
        /// </summary>
        private List<GameItemInstance> gameItems = new List<GameItemInstance>();

        public MusicTeamPlayer(MusicClubMiniGame game, MusicMiniGameTeam team, ActorFinder.ActorCharacterAgent agent, MemberSlot memberSlot)
        {
            this.game = game;
            this.team = team;
            this.agent = agent;
            this.memberSlot = memberSlot;
            this.characterEntity = agent.Character;
            if (memberSlot.SlotAnimation.animations != null && memberSlot.SlotAnimation.animations.Count > 0)
            {
                int index = memberSlot.SlotAnimation.GetRandomAnimation();
                this.anim = memberSlot.SlotAnimation.animations[index].animation;
            }
            else
            {
                this.anim = memberSlot.SlotAnimation.Animation;
            }
        }

        public void Update(float dt)
        {
            // Training uses scaled game time and matches use unscaled time; any other type reads
            // 0.
            float time = game.Type switch
            {
                IClubMiniGame.GameType.Train => UnityEngine.Time.time,
                IClubMiniGame.GameType.Match => UnityEngine.Time.unscaledTime,
                _ => 0f,
            };

            // Returns while the agent is in any other state, so neither the state nor the
            // animation advances until it settles.
            if (agent.state != ActorFinder.ActorCharacterAgentState.waiting
                && agent.state != ActorFinder.ActorCharacterAgentState.unknown)
            {
                return;
            }

            switch (state)
            {
                case State.Start:
                    // This frame only equips items; the animation key is first set on the next
                    // ready Update.
                    state = State.Playing;
                    if (memberSlot.SlotAnimation != null && memberSlot.SlotAnimation.HoldItems is { Count: > 0 })
                    {
                        if (characterEntity != null)
                        {
                            foreach (var item in memberSlot.SlotAnimation.HoldItems)
                            {
                                if (Module<GameItemModule>.Instance.TryGetGameItemById(item.HoldItemId, out GameItem gameItem))
                                {
                                    // Each hold item is looked up by id; unknown ids and failed
                                    // additions are skipped.
                                    GameItemInstance instance = characterEntity.AddBagItem(gameItem, true, item.Part, item.HoldStyleID);
                                    if (instance != null)
                                    {
                                        gameItems.Add(instance);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case State.Playing:
                    {
                        // A null slot animation holds the pose at key 0.
                        if (memberSlot.SlotAnimation == null)
                        {
                            agent.animationKey = 0;
                        }
                        else
                        {
                            // The key is derived from the recorded start time, the animation speed
                            // and the current clock.
                            agent.animationKey = anim.animationConfig.CalcutaleAnimationKey(
                                    startTime, anim.Speed, time);
                        }
                        break;
                    }
            }
        }

        public void Start()
        {
            // Replaces any previous state, so calling Start again restarts the timing and
            // re-equips items on the next ready Update.
            state = State.Start;
            float time = game.Type switch
            {
                IClubMiniGame.GameType.Train => UnityEngine.Time.time,
                IClubMiniGame.GameType.Match => UnityEngine.Time.unscaledTime,
                _ => 0f,
            };
            startTime = time;
        }

        public void End()
        {
            state = State.Unknown;
            if (characterEntity != null && gameItems.Count > 0)
            {
                foreach (var item in gameItems)
                {
                    characterEntity.RemoveBagItem(item);
                }
            }
            // Cleared after removal, so a second End removes nothing.
            gameItems.Clear();
        }
    }
}
