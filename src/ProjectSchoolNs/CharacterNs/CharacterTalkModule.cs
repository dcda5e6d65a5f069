/*
 * Shows a short speech balloon for characters placed into a UI component. It tracks one live
 * balloon per character and, for each UI component, the characters shown there. OpenCharactersUI
 * closes that component's previous balloons and then calls PutCharactersToUI. PutCharactersToUI
 * replaces each character's balloon with a new one anchored to a UI position. A balloon removes
 * itself from the map on destruction only while it is still the current one for its character, and
 * OnUnload destroys every balloon left.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色放进界面（岗位格、名单）时在界面上说一句话：有特殊状态的说状态的话，否则说一句默认的话
    /// （同 CharacterTalkTitle）。气泡跟随界面上的位置，按界面记下，重新打开界面时换掉上次的气泡
    /// </summary>
    public class CharacterTalkModule : Module<CharacterTalkModule>
    {
        private const string BalloonKey = "TalkBalloon";
        /// <summary>
        /// Stay time, in seconds, passed to every balloon's BalloonParameter.
        /// </summary>
        private const float BalloonStayTime = 3f;

        private readonly Dictionary<CharacterEntity, BalloonBaseComponent> balloons = new Dictionary<CharacterEntity, BalloonBaseComponent>();
        /// <summary>
        /// Lists the characters given a balloon, per UI component; they are used only to close
        /// those balloons when the same component opens again. Lists are cleared but never removed
        /// while the module is loaded.
        /// </summary>
        private readonly Dictionary<Component, List<CharacterEntity>> charactersByUI = new Dictionary<Component, List<CharacterEntity>>();

        protected override void OnUnload()
        {
            // 先清空再收气泡：收气泡时的回调会改动字典
            var all = new List<BalloonBaseComponent>(balloons.Values);
            balloons.Clear();
            charactersByUI.Clear();
            foreach (var balloon in all)
            {
                // The implicit bool check skips null balloons, and isDestory skips ones already
                // torn down.
                if (balloon && !balloon.isDestory)
                {
                    balloon.DestroyBalloon();
                }
            }
            base.OnUnload();
        }

        /// <summary>
        /// 界面刚打开：先收掉这个界面上次的气泡，再让现在在里面的角色说话
        /// </summary>
        public void OpenCharactersUI(Component ui, IList<(CharacterEntity, I_FollowableTarget)> characters)
        {
            if (charactersByUI.TryGetValue(ui, out var last))
            {
                foreach (var character in last)
                {
                    CloseBalloon(character);
                }
                // The list object is kept and emptied, so PutCharactersToUI reuses it for this UI.
                last.Clear();
            }
            PutCharactersToUI(ui, characters);
        }

        /// <summary>
        /// 角色刚放进界面：每人在自己的位置上说一句，同一角色之前的气泡被替换
        /// </summary>
        public void PutCharactersToUI(Component ui, IList<(CharacterEntity, I_FollowableTarget)> characters)
        {
            if (!charactersByUI.TryGetValue(ui, out var list))
            {
                list = new List<CharacterEntity>();
                charactersByUI[ui] = list;
            }

            foreach (var (character, target) in characters)
            {
                // Entries with a missing character or target are skipped without touching that
                // character's existing balloon.
                if (character == null || target == null)
                {
                    continue;
                }
                // The old balloon is closed even when no new text follows, so a character with
                // nothing to say loses its previous balloon.
                CloseBalloon(character);
                string text = GetTalkText(character);
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                // 目标是界面上的位置，不再按世界坐标换算
                I_FollowableTarget uiTarget = target.IsUIPos ? target : new FuncAgent(target.GetPosition, true);
                // The balloon goes on the FrontUI layer with the shared key and stay time.
                var balloon = Module<UIBalloonSystem>.Instance.CreateUIBalloon(
                    new BalloonParameter(uiTarget, BalloonStayTime, BalloonKey, text) { UIlayer = UILayer.FrontUI });
                if (balloon == null)
                {
                    // No balloon was created, so the character is not recorded for this UI.
                    continue;
                }
                balloons[character] = balloon;
                // The identity check matters because a later call may already have replaced this
                // character's balloon; removing without it would drop the newer entry.
                balloon.OnDestory += () =>
                {
                    if (balloons.TryGetValue(character, out var current) && current == balloon)
                    {
                        balloons.Remove(character);
                    }
                };
                // Keeps each character once per UI even when it is put in repeatedly.
                if (!list.Contains(character))
                {
                    list.Add(character);
                }
            }
        }

        private void CloseBalloon(CharacterEntity character)
        {
            if (balloons.TryGetValue(character, out var balloon))
            {
                // Removing the entry before DestroyBalloon means the OnDestory handler finds no
                // match and does nothing.
                balloons.Remove(character);
                if (balloon && !balloon.isDestory)
                {
                    balloon.DestroyBalloon();
                }
            }
        }

        private static string GetTalkText(CharacterEntity character)
        {
            // A special status takes precedence over the default lines. Its text is returned even
            // if empty, and an empty text shows no balloon.
            if (character.SpecialStatus != null)
            {
                return character.SpecialStatus.textCmoounicateData;
            }
            return Module<CharacterModule>.Instance.GetConfig<CharacterModuleConfig>().GetRandomDefaultRespectsText(character);
        }
    }
}
