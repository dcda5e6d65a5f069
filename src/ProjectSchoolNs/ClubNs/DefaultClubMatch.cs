/*
 * Stages the default club match in an instantiated copy of the configured cutscene prefab. When
 * planning starts, it creates the copy, overrides the pixel camera's bounds with the copy's bounds
 * and builds the court from the copy's court behaviour. Finishing the plan restores the camera
 * bounds. Triggering the battle prepares the court's minigame with both teams when there is one;
 * otherwise it plays the cutscene. RecoverScene destroys the copy.
 */
using System;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.UINs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.TimeNs;
using Unity;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// 默认社团比赛
    /// </summary>
    public class DefaultClubMatch : ClubMatch
    {
        public DefaultClubMatch(ClubBase club, MatchSpot spot, bool showGame) : base(club, spot, showGame)
        {
        }

        private GameObject cutsceneGO;
        private CutSceneV2 cutscene;

        protected override void OnStartPlanInitCourt()
        {
            // The cutscene in the config prefab itself is deactivated before instantiating, so the
            // copy starts with its cutscene inactive; lookups below therefore include inactive
            // children.
            var matchCutscene = config.matchCutscene.GetComponentInChildren<CutSceneV2>();
            if (matchCutscene)
            {
                matchCutscene.gameObject.SetActive(false);
            }

            cutsceneGO = Object.Instantiate(config.matchCutscene);
            cutsceneGO.transform.position = new Vector3(1000, 0, 1000);

            var camBounds = cutsceneGO.GetComponent<CameraBounds>();
            if (Module<CameraModule>.Instance.MainControl is PixelCameraController pixelCameraController)
            {
                pixelCameraController.OverrideCameraBounds(camBounds);
            }

            cutscene = cutsceneGO.GetComponentInChildren<CutSceneV2>(true);
            var court = cutsceneGO.GetComponentInChildren<ClubCourtBehaviour>();

            // The court wraps the copy's court behaviour and is initialised right away, before its
            // point anchor is rescaled.
            Court = new InternalClubCourt(club, court);
            Court.InitCourt();

            Court.PointAnchor.localScale= Vector3.one* 1.414f;
        }

        protected override void OnFinishPlan()
        {
            // Looks the cutscene up again from the copy, including inactive children, before the
            // base finish runs.
            cutscene = cutsceneGO.GetComponentInChildren<CutSceneV2>(true);
            
            if (Module<CameraModule>.Instance.MainControl is PixelCameraController pixelCameraController)
            {
                pixelCameraController.ResetCameraBounds();
            }
            
            base.OnFinishPlan();
        }

        protected override void TriggerBattle()
        {
            base.TriggerBattle();

            // 先触发游戏，然后再播放过场动画
            if (!cutscene)
            {
                throw new NotImplementedException();
            }
            
            // OnSkipGame runs when the cutscene finishes playing.
            cutscene.onEndPlay += OnSkipGame;
            cutscene.InitMatch();

            // Each team gets as many slots as the court's configured member count. The player's
            // team uses the court's strategy runtime and the rival uses its own. In this branch
            // the cutscene is not played here.
            if (Court?.Game != null)
            {
                var teamConfigs = new[]
                {
                    new MiniGameTeamInfo(club.player, Court.Config.ClubMemberCount,
                        Court.StrategyCategoryRuntime.GetStrategyRuntime()),
                    new MiniGameTeamInfo(rival, Court.Config.ClubMemberCount, rival.StrategyRuntime),
                };

                var elders = Court.Teams[0].students;

                // The player's slots are filled in order from the court's first team; a missing
                // student leaves a null entity.
                for (int i = 0; i < elders.Length; i++)
                {
                    teamConfigs[0].Entities[i] = elders[i]?.CharacterEntity;
                }

                Court.Game.Prepare(IClubMiniGame.GameType.Match, teamConfigs, shouldWin);
            }
            else
            {
                cutscene.Play();
            }
        }

        protected override void RecoverScene()
        {
            // Cleanup errors are logged and swallowed so that base.RecoverScene still runs.
            try
            {
                if (cutsceneGO)
                {
                    Object.Destroy(cutsceneGO);
                    cutsceneGO = null;
                }

                cutscene = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            base.RecoverScene();
        }
    }
}
