/*
 * Basketball club that loads BasketballGameConfig from the config manager in OnInit and exposes it
 * both typed and as the club's mini-game config, which BasketballClubMiniGame reads back through
 * Config.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Cinemachine;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BasketballClub : ClubBase
    {
        BasketballGameConfig basketballGameConfig;
        public BasketballGameConfig BasketballGameConfig => basketballGameConfig;
        public override ClubMiniGameConfig MiniGameConfig => basketballGameConfig;

        protected override void OnInit()
        {
            base.OnInit();
            basketballGameConfig = Framework.ConfigMgr.GetConfig<BasketballGameConfig>();
        }
    }
}
