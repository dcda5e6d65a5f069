/*
 * Drives one AI basketball player as a small state machine. Update makes a decision only after the
 * state cooldown runs out: chase the loose ball, attack or defend. Along the way it builds
 * newState, commits it through the state setter, which loads that state's config and can lock
 * decisions until the animation ends, and picks up the ball when close enough. Animation keys and
 * mutual pushing run every frame. Passing and shooting do not move the ball directly; they hand
 * BallItem a delayed target timed by the new state's effect start time. Movement writes the
 * agent's static position and rotation.
 */
using System.Linq;
using UnityEngine;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using ActorFinder;
using FrameworkNs;

namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BasketballPlayer
    {



        public enum State
        {
            Run,
            Rob,
            Defend,
            Pass,
            Receive,
            Dribble,
            Help,
            Shoot,
            Stand
        }
        /// <summary>
        /// Slot in the team strategy; it also picks among a state's animations.
        /// </summary>
        public int index;
        public float pushPower;
        public float pushDistance;
        public float runSpeed;

        public ActorCharacterAgent agent;
        BasketballClubMiniGame game;

        public readonly BasketballTeam team;


        public BasketballGameConfig matchConfig => game.Config;
        public bool isMoving;

        /// <summary>
        /// Built during a decision, starting at Stand; Move turns Stand into Run, and the result is
        /// committed at the end of the decision.
        /// </summary>
        State newState;
        State _state;
        public State state
        {
            get => _state;
            set { 
                // Assigning the current state again is ignored, so the animation start time is not
                // reset. stateCD is set only for waitAnimationEnd states; otherwise it stays at or
                // below zero and a decision runs every frame.
                if(value==_state) return;
                _state = value;
                stateConfig = game.stateConfigDict[value];
                stateStartTime = Time.time;
                if (stateConfig.waitAnimationEnd)
                {
                    stateCD = stateConfig.animations[0].animationConfig.GetAnimationLength(stateConfig.animations[0].Speed);
                }
            }
        }

        float stateStartTime;
        BasketballGameConfig.StateConfig stateConfig;
        BasketballGameConfig.StateConfig newStateConfig => game.stateConfigDict[newState];
        private float dt;
        private SceneIconElementGroup group;
        public BasketballPlayer rivalPlayer;
        /// <summary>
        /// stateCD blocks decisions while positive; actionCD spaces out rob and pass attempts and
        /// is set through CanAct.
        /// </summary>
        float stateCD;
        float actionCD;
        public GameItemInstance ball=>game.ball;
        public BallItem ballItem=>game.ballItem;

        /// <summary>
        /// Falls back to the player's own team when there is no rival, as in a one-team session.
        /// </summary>
        public BasketballTeam GetrivalTeam
        {
            get
            {
                if (team.rivalTeam != null)
                {
                    return team.rivalTeam;
                }
                return team;
            }
        }
        
        
        /// <summary>
        /// Strategy position for this index on the court, placed using the rival team pivot's
        /// local-to-world matrix.
        /// </summary>
        public Vector3 attackPos => team.StrategyRuntime.GetPositionPoint(index, game.ClubCourt,
            GetrivalTeam.Povit.transform.localToWorldMatrix);

        /// <summary>
        /// Matches read the agent's static position; other sessions read the character's position;
        /// the zero vector is the fallback when either is missing.
        /// </summary>
        public Vector3 currentPos => game is { IsMatch: true } ? agent?.StaticPosition ?? Vector3.zero : agent?.Character?.GetPosition() ?? Vector3.zero;

        public Vector3 finalRivalDefendPos => GetRivalDefendPos(attackPos);
        public Vector3 currentRivalDefendPos => GetRivalDefendPos(currentPos);

        /// <summary>
        /// With pushDistance 1 this is 1.2.
        /// </summary>
        float defendDistance => matchConfig.pushDistance+0.2f;
        public BasketballPlayer(int index, ActorCharacterAgent agent, BasketballClubMiniGame game, BasketballTeam team)
        {
            this.agent = agent;
            this.game = game;
            this.team = team;
            this.index = index;
            this.pushDistance = game.Config.pushDistance;
            this.pushPower = game.Config.pushPower;
            this.runSpeed = game.Config.runSpeed;
            // Setting Stand here loads stateConfig, so UpdateAnim has a config before the first
            // decision.
            state = State.Stand;
            currentAttackPos = attackPos;
        }
        Vector3 currentAttackPos;

        public void Update(float dt)
        {
            if (agent.Character == null) return;
            this.dt = dt;
            // Both cooldowns count down every frame, even when no decision runs.
            actionCD-=dt;
            stateCD-=dt;
            if (stateCD <= 0)
            {
                newState = State.Stand;
                var ballPos = ball.GetPosition();
                var ballTeam = ballItem.team;
                // Chasing is considered only for a loose ball that is not tagged with the rival
                // team.
                var shouldChase =
                    game.ballHolderCharacter == null 
                    &&  ballTeam!=GetrivalTeam;
                if (shouldChase)
                {
                    // The named receiver, or the rival player paired with this one, always goes
                    // after a pass.
                    shouldChase = ballItem.receiver==this || (rivalPlayer != null && ballItem.receiver==rivalPlayer);
                    if (!shouldChase)
                    {
                        // Otherwise a ball at rest or tagged with this team is chased by the
                        // nearest players: for this team's ball only the nearest one chases, for
                        // other balls the two nearest do. Example: at distance 3 with teammates at
                        // 2 and 5, closer is 1, so this player chases a neutral ball but not its
                        // own team's.
                        if (ballItem.canChase || ballTeam == team)
                        {
                            var distance = Vector3.Distance(ballPos, currentPos);
                            int closer = 0;
                            foreach (var player in team.players)
                            {
                                if (player != this && player.agent.Character!=null)
                                {
                                    if (Vector3.Distance(ballPos, player.currentPos) < distance)
                                    {
                                        closer++;
                                        continue;
                                    }
                                }
                            }
                            var canChase =
                                     ballTeam == team 
                                         ? closer < 1 
                                         : closer < 2;
                            shouldChase = canChase;
                        }
                    }
                }
                

                if (shouldChase)
                {
                    ChaseBall();
                }
                else
                {
                    bool attack;
                    // With a loose ball, this side defends if the ball is the rival's and attacks
                    // if it is its own. For a pass in flight, the receiver's team attacks.
                    // Otherwise the side whose target basket is nearer the ball attacks.
                    if (game.ballHolderCharacter == null)
                    {
                        if (ballTeam == GetrivalTeam)
                        {
                            attack = false;
                        }
                        else if (ballTeam == team)
                        {
                                attack = true;
                        }
                        else if (ballItem.receiver != null)
                        {
                            attack = ballItem.receiver.team == team;
                        }
                        else
                        {
                            attack = (ballPos - team.ownBasket.transform.position).magnitude 
                                     > (ballPos - team.targetBasket.transform.position).magnitude;
                        }
                    }
                    else
                    {
                        // With a held ball, a player attacks only if the holder is a teammate.
                        attack = team.playerDict.ContainsKey(game.ballHolderCharacter);
                    }

                    if (attack)
                    {
                        Attack();
                    }
                    else
                    {
                        Defend();
                    }
                }

                state = newState;
                // Pickup is checked right after committing the state, using the ball position read
                // at the start of the decision.
                if (ballItem.canHold)
                {
                    if ((ballPos - currentPos).magnitude < matchConfig.maxHoldBallDistance)
                    {
                        HoldBall();
                    }
                }
            }

            UpdateAnim();
            UpdatePush();
        }

        void UpdateAnim()
        {
            // Index modulo the animation count lets teammates in the same state play different
            // animations.
            var animationConfig = stateConfig.animations[index % stateConfig.animations.Length];
            agent.animationKey = animationConfig.animationConfig.CalcutaleAnimationKey(
                stateStartTime, animationConfig.Speed, Time.time, false);
        }

        /// <summary>
        /// Each player closer than pushDistance pushes this one away at pushPower units per second
        /// (pushPower 1 at dt 0.02 moves 0.02 units); a defender also shoves a rival the opposite
        /// way. Overlapping players get a zero direction and no push.
        /// </summary>
        void UpdatePush()
        {
            if (pushPower <= 0) return;
            foreach (var player in game.playerDict.Values)
            {
                if (player != this && player.agent.Character!=null)
                {
                    var pos = currentPos;
                    var pos2 = player.currentPos;
                    if (Vector3.Distance(pos, pos2) < pushDistance)
                    {
                        var dir = pos - pos2;
                        dir = dir.normalized;
                        agent.StaticPosition += dir * (pushPower * dt);
                        if (state == State.Defend)
                        {
                            if (GetrivalTeam.playerDict.TryGetValue(player.agent.Character, out var rivalPlayer))
                            {
                                rivalPlayer.agent.StaticPosition -= dir * (pushPower * dt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called on the attacker: a point defendDistance from them toward the basket they attack,
        /// where their marker stands.
        /// </summary>
        Vector3 GetRivalDefendPos(Vector3 pos)
        {
            return Vector3.MoveTowards(pos, team.targetBasket.transform.position, defendDistance);
        }

        /// <summary>
        /// Matches attach to the agent, other sessions to the character.
        /// </summary>
        void HoldBall()
        {
            if (game.IsMatch)
                ball.AttachAgent(agent);
            else
                ball.AttchCharacter(agent.Character);
            game.PlayAudio(game.Config.BB_TakeTheBall, agent.position);
        }
        void ChaseBall()
        {
            
            var ballPos = ball.GetPosition();
            Move(ballPos, 0.05f);
        }

        /// <summary>
        /// A holder first tries to pass; failing that, it dribbles to its attack position, then
        /// faces the basket and shoots. Non-holders only move to their attack position.
        /// </summary>
        void Attack()
        {
            if (game.ballHolderCharacter == agent.Character)
            {
                if (TryPass()) return;
                else
                {
                    newState = State.Dribble;
                }
            }

            // FormatAttack returns false while the player is still moving, so a shot only comes
            // after arrival.
            if (!FormatAttack()) return;
            TurnTo(team.targetBasket.transform.position);
            if (game.ballHolderCharacter == agent.Character)
            {
                Shoot();
            }
        }

        void Defend()
        {
            // Without a paired rival the player keeps the Stand state for this decision.
            if (rivalPlayer == null) return;
            if (rivalPlayer.game == null || rivalPlayer.agent == null)
            {
                
                return;
            }
            var pos = rivalPlayer.currentRivalDefendPos;
            if (Move(pos, 0.1f))
            {
                TurnTo(rivalPlayer.currentPos);
                // A rob is tried only once the defender is in position and facing the holder.
                if (game.ballHolderCharacter == rivalPlayer.agent.Character)
                {
                    Rob();
                }
            }
        }

        void Rob()
        {
            // CanAct uses up the one-second cooldown whether or not the roll below succeeds.
            var canRob = CanAct(1);
            if (canRob)
            {
                if (Random.value < matchConfig.robChance * team.GetSuccessChance())
                {
                    HoldBall();
                    // The robbed player's state cooldown is cleared so it decides again on its
                    // next update.
                    if (rivalPlayer.stateCD > 0) rivalPlayer.stateCD = 0f;
                }
            }
        }

        bool FormatAttack()
        {
            // Each player re-rolls on frames where frameCount mod 31 equals its hash mod 31,
            // spreading the re-rolls across frames.
            if (Time.frameCount % 31 == this.GetHashCode() % 31)
            {
                var point = UnityEngine.Random.insideUnitCircle*matchConfig.attackPosRandomRange;
                currentAttackPos = attackPos + new Vector3(point.x, 0, point.y);
            }
            return Move(currentAttackPos, 0.1f);
        }

        void Shoot()
        {
            
            newState=State.Shoot;
            game.PlayAudio(game.Config.BB_Toulan, agent.position);
            // The outcome is fixed now: the fractional part of unscaled time is compared with the
            // success chance, so at time 12.3 the value 0.3 scores against a 0.5 chance.
            bool scored = (Time.unscaledTime % 1) < team.GetSuccessChance();
            var endPos = team.targetBasket.transform.position;
            // Position captured by the callbacks, which run when the ball reaches the target;
            // BallItem fires them only for flights that have a y curve.
            var anoterBallAudioPos = endPos;
            if (scored)
            {
                ballItem.onReachTarget += () =>
                {
                    team.GetScore();
                    game.PlayAudio(game.Config.BB_Goal_Net,anoterBallAudioPos);
                    game.PlayMatchAudio(game.Config.BB_Crowd_Possitive,agent.position);
                    game.PlayMatchAudio(game.Config.BB_GetScore,anoterBallAudioPos);
                };
            }
            else
            {
                ballItem.onReachTarget += () =>
                {
                    game.PlayAudio(game.Config.BB_Border, anoterBallAudioPos);
                    game.PlayMatchAudio(game.Config.BB_Crowd_Negative,agent.position);
                };
                // A miss lands 0.5 units to the side, at right angles to the line between the
                // baskets, on a side set by frame parity.
                var normal = Vector3.Cross((team.targetBasket.transform.position - team.ownBasket.transform.position).normalized,Vector3.up);
                endPos += normal * (0.5f * (Time.frameCount%2==0?1:-1));
            }
            // newStateConfig is the Shoot config here, so its effect time delays the release.
            ballItem.SetTargetDelay(endPos, newStateConfig);
        }

        bool TryPass()
        {
            if (rivalPlayer == null || !matchConfig || team?.players == null) return false;
            
            // A pass is considered only when the marker is within defendDistance + 0.2 and stands
            // within 30° of the way to this player's attack position.
            var rivalForward = (rivalPlayer.currentPos - currentPos);
            if (rivalForward.magnitude > defendDistance + 0.2f)
                return false;
            if (Vector3.Angle(rivalForward, currentAttackPos - currentPos) > 30f) return false;
            // The 0.5 s cooldown is used up before the pass roll, so a failed roll still waits.
            if (!CanAct(0.5f)) return false;
            if (Random.value > matchConfig.passChance) return false;

            

            // Teammates are tried nearest first; ones too close, still on cooldown, or with any
            // rival within 30° of the pass line are skipped.
            foreach (var teammate in team.players.Where(p=>p.Valid).OrderBy(p => (p.currentPos - currentPos).magnitude))
            {
                if (teammate == this) continue;
                if (teammate.actionCD>0) continue;
                var passVector = teammate.currentPos - currentPos;
                if (passVector.magnitude < matchConfig.minPassDistance) continue;

                if (!team.rivalTeam.players.Any(p=>p.Valid)) continue;
                if (GetrivalTeam.players.Min(r => Vector3.Angle(r.currentPos - currentPos, passVector)) < 30) continue;

                newState = State.Pass;
                game.PlayAudio(game.Config.BB_Pass, agent.position);

                TurnTo(teammate.currentPos);
                // The pass aims at the teammate's position now, not where they are heading.
                var endPos = teammate.currentPos;
                
                ballItem.SetTargetDelay(endPos, newStateConfig);
                // Naming the receiver makes that teammate chase and lets the ball be caught in
                // flight.
                ballItem.receiver = teammate;
                return true;
            }
            return false;
        }

        public bool Valid
        {
            get
            {
                // In matches an agent is enough; otherwise a live character is needed.
                if (game != null && game.IsMatch) return agent != null; 
                return agent?.Character != null;
            }
        }
        
        void TurnTo(Vector3 pos)
        {
            var forward = pos - currentPos;
            // Only the yaw of the look rotation is kept.
            agent.StaticRotation = Quaternion.LookRotation(forward, Vector3.up).eulerAngles.y;
        }

        /// <summary>
        /// Returns true once the horizontal gap is under maxDistance. Otherwise it steps runSpeed *
        /// dt toward the target (runSpeed 4 at dt 0.02 gives 0.08 units), turns to face it, and
        /// pins the height to the court.
        /// </summary>
        bool Move(Vector3 targetPos, float maxDistance)
        {
            var forward = targetPos - currentPos;
            forward.y = 0;
            if (forward.magnitude < maxDistance)
                return true;

            if (newState == State.Stand)
            {
                newState = State.Run;
            } 

            agent.StaticPosition = Vector3.MoveTowards(currentPos, targetPos, dt*runSpeed);
            agent.StaticRotation = Quaternion.LookRotation(forward, Vector3.up).eulerAngles.y;
            agent.StaticPosition.y = game.height;
            isMoving = true;
            return false;
        }

        /// <summary>
        /// Starts the cooldown on success, so every successful call delays the next rob or pass
        /// check.
        /// </summary>
        bool CanAct(float cd)
        {
            if (actionCD > 0) return false;
            actionCD = cd;
            return true;
        }
    }
}
