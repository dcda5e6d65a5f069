/*
 * Holds one side of a basketball club mini-game: its score, its baskets, its players, and which
 * opponent each player guards. The constructor looks up the team's actor in the game by team name.
 * Start turns that actor's agents that have a character into BasketballPlayer objects, registered
 * both here and in the game's player dictionary, and Update then drives them each frame.
 * RefreshRivalPlayers pairs this team's players with the rival's players by distance.
 * GetSuccessChance leans a chance toward the outcome marked by shouldWin, and GetScore adds a
 * point and, in a match, hands the ball to the rival.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BasketballTeam : IClubMiniGameTeam
    {
        public string teamName;
        public BasketballClubMiniGame game;
        public Transform ownBasket;
        /// <summary>
        /// The basket this team shoots at is the rival's own basket; with no rival set it falls
        /// back to this team's own basket.
        /// </summary>
        public Transform targetBasket
        {
            get
            {
                if (rivalTeam != null)
                    return rivalTeam.ownBasket;
                return ownBasket;
            }
        }
        /// <summary>
        /// Agents of this actor become the players in Start, which then clears the field.
        /// </summary>
        public ActorFinder.Actor TeamActor;
        public Dictionary<CharacterEntity, BasketballPlayer> playerDict;
        public BasketballTeam rivalTeam;
        public string TeamName
        {
            get
            {
                return teamName;
            }
        }
        public Transform Pivot
        {
            get
            {
                return Povit;
            }
        }
        public Transform Povit;
        public List<BasketballPlayer> players;
        public int score;
        public int Score
        {
            get
            {
                return score;
            }
        }
        public IClubStrategyRuntime StrategyRuntime
        {
            get
            {
                return team.StrategyRuntime;
            }
        }

        /// <summary>
        /// Marks the team the score should drift toward; GetSuccessChance reads it.
        /// </summary>
        public bool shouldWin;

        MiniGameTeamInfo team;

        public BasketballTeam(BasketballClubMiniGame game, string teamName, MiniGameTeamInfo team, Transform Basketry, Transform Povit)
        {
            this.teamName = teamName;
            this.game = game;
            this.team = team;
            this.ownBasket = Basketry;
            // teamName must be a key of the game's actor dictionary.
            this.TeamActor = game.EC.ActorsDic[teamName];
            this.playerDict = new();
            this.Povit = Povit;
        }
        public void Start()
        {
            for (var i = 0; i < TeamActor.agentList.Count; i++)
            {
                var agent = TeamActor.agentList[i];
                if (agent.Character != null)
                {
                    // The agent's list index becomes the player's index, and the same instance is
                    // stored in both dictionaries; agents without a character get no player.
                    var player = game.playerDict[agent.Character] = playerDict[agent.Character] = new(i, agent, game, this);
                }
            }
            players = playerDict.Values.ToList();
            TeamActor = null;
        }
        public void RefreshRivalPlayers()
        {
            if (players == null || game == null)
                return;
            for (var i = 0; i < players.Count; i++)
            {
                var player = players[i];
                if (player.agent?.Character == null)
                {
                    // Stepping the index back keeps the next player from being skipped after the
                    // removal.
                    players.RemoveAt(i);
                    i--;
                }
                player.rivalPlayer = null;
            }
            if (rivalTeam?.players != null)
            {
                // The ball holder sorts first, so the player guarding the ball is picked before
                // any other pairing.
                var yeet = rivalTeam.players.OrderByDescending(p => p == game.ballHolder ? 1 : 0);
                foreach (BasketballPlayer rivalPlayer in yeet)
                {
                    if (rivalPlayer != null)
                    {
                        var pos = Vector3.Lerp(rivalPlayer.currentRivalDefendPos, rivalPlayer.finalRivalDefendPos, 0);
                        // Only unpaired players are candidates, so each player here guards at most
                        // one opponent and the link is set on both sides; if this team has fewer
                        // players, the last opponents in the order get no guard from it.
                        var nearestPlayer = players.Where(p => p?.rivalPlayer == null).MinOneWithGC(p => Vector3.Distance(p.currentPos, pos));
                        if (nearestPlayer != null)
                        {
                            nearestPlayer.rivalPlayer = rivalPlayer;
                            rivalPlayer.rivalPlayer = nearestPlayer;
                        }
                    }
                }
            }
            // Players left over when this team outnumbers the rival guard the ball holder instead.
            foreach (var player in players)
            {
                if (player != null)
                {
                    if (player.rivalPlayer == null)
                    {
                        player.rivalPlayer = game.ballHolder;
                    }
                }
            }
        }
        /// <summary>
        /// The first loop drops players whose character is gone, then the second updates the rest
        /// once per frame.
        /// </summary>
        public void Update(float dt)
        {
            for (var i = 0; i < players.Count; i++)
            {
                var player = players[i];
                if (player.agent.Character == null)
                {
                    // As above, the index steps back after a removal so no player is skipped.
                    players.RemoveAt(i);
                    i--;
                }
            }

            foreach (var p in players)
            {
                var c = p.agent.Character;
                p.Update(dt);
            }
        }
        public void End()
        {

        }
        /// <summary>
        /// 用于教学的游戏，胜率和游戏难度
        /// </summary>
        public float GetSuccessChance()
        {
            if (!game.IsMatch)
            {
                return 0.5f;
            }
            var isLate = game.willEndSoon;
            bool me = shouldWin;
            // Example: shouldWin at 3 to 3 late gives 1, at 4 to 3 gives 0.67, at 5 to 3 falls
            // through to 0.5; the other team at 3 to 4 gets 0.33, or 0 late.
            var diff = score - rivalTeam.score;
            if (me)
            {
                if (diff < 0)
                {
                    return 1f;
                }
                else if (diff == 0)
                {
                    return isLate ? 1 : 0.85f;
                }
                else if (diff == 1)
                {
                    return 0.67f;
                }
            }
            else
            {
                if (diff > 0)
                {
                    return 0f;
                }
                else if (diff == 0)
                {
                    return isLate ? 0 : 0.15f;
                }
                else if (diff == -1)
                {
                    return isLate ? 0 : 0.33f;
                }

            }
            return 0.5f;
        }
        //先进到篮筐←=得分
        public void GetScore()
        {
            if (!game.IsPlaying)
                return;
            var score = ++this.score;
            // A point only counts while playing; in a match the ball's team switches to the rival
            // if the rival has players.
            if (game.IsMatch && rivalTeam.playerDict.Count > 0)
                game.ballItem.team = rivalTeam;
        }
    }
}
