/*
 * Turns the influence rank into on-screen feedback. The After attribute places this module after
 * InfluenceModule and TalkModule. Each update reads the current rank from InfluenceModule. A new
 * rank has to hold for KeepTime unscaled seconds before OnAuraChange announces it. Separately,
 * every frame moves four environment weights toward the volume that matches the current rank.
 * OnAuraChange raises OnAuraChanged every time, but it skips the message box for the first change.
 * After that, it shows a soft message box with the school's satisfaction text.
 */
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using ProjectSchoolNs.AssetNs;
using TMPro;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.InfluenceNs
{
    [After(typeof(InfluenceModule), typeof(TalkModule))]
    public class InfluenceAuraDisplayModule : Module<InfluenceAuraDisplayModule>, IUpdatable
    {
        /// <summary>
        /// The rank last announced. It starts at middle, so a different starting rank is announced
        /// once it has held for KeepTime.
        /// </summary>
        public LevelRank lastState = LevelRank.middle;
        public float environmentlerpSpeed = 0.1f;
        /// <summary>
        /// Stays false until the first OnAuraChange, which only raises OnAuraChanged and shows no
        /// message.
        /// </summary>
        bool isInitState = false;

        public LevelRank auraState;

        public float KeepTime = 10;
        /// <summary>
        /// Unscaled seconds the current auraState has held. It resets to 0 whenever the rank
        /// changes.
        /// </summary>
        float time = 0;

        public System.Action OnAuraChanged;

        CommonMessageBox currentBox;

        protected override void OnLoad()
        {
            base.OnLoad();
            Module<InfluenceModule>.Instance.RefreshInfluence();
            // One immediate update after the refresh, so auraState matches the rank at load.
            OnUpdate(1);
        }

        public void OnUpdate(float dt)
        {
            var environmentRoot = ProjectSchoolNs.EnvironmentNs.EnvironmentModule.Instance.environmentRoot;
            // Unscaled time keeps both the hold timer and the blend speed independent of pause and
            // game speed.
            float deltaTime = Time.unscaledDeltaTime;
            var currentinfluenceRank = Module<InfluenceModule>.Instance.InfluenceRank;
            if (auraState != currentinfluenceRank)
            {
                auraState = currentinfluenceRank;
                time = 0;
            }
            // With KeepTime 10, a change from low to high that lasts 10 unscaled seconds calls
            // OnAuraChange(low, high) and sets lastState to high. If the rank changes earlier, the
            // timer restarts at 0.
            if (time < KeepTime && lastState != auraState)
            {
                time += deltaTime;
                if (time >= KeepTime)
                {
                    OnAuraChange(lastState, auraState);
                    lastState = auraState;
                }
            }

            // Blending is skipped while there is no environment root.
            if (ProjectSchoolNs.EnvironmentNs.EnvironmentModule.Instance?.environmentRoot == null) return;

            // With environmentlerpSpeed 0.1, a weight moves 0.1 per unscaled second, so a full
            // change from 0 to 1 takes about 10 seconds at any frame rate.
            float lerpSpeed = deltaTime * environmentlerpSpeed;
            // The volume matching the rank rises and the others fall. At middle all four fall,
            // which leaves the base environment.
            switch (auraState)
            {
                case LevelRank.verylow:
                    environmentRoot.VeryBad.weight += lerpSpeed;
                    environmentRoot.Bad.weight -= lerpSpeed;
                    environmentRoot.Good.weight -= lerpSpeed;
                    environmentRoot.VeryGood.weight -= lerpSpeed;

                    break;
                case LevelRank.low:
                    environmentRoot.VeryBad.weight -= lerpSpeed;
                    environmentRoot.Bad.weight += lerpSpeed;
                    environmentRoot.Good.weight -= lerpSpeed;
                    environmentRoot.VeryGood.weight -= lerpSpeed;
                    break;
                case LevelRank.middle:
                    environmentRoot.VeryBad.weight -= lerpSpeed;
                    environmentRoot.Bad.weight -= lerpSpeed;
                    environmentRoot.Good.weight -= lerpSpeed;
                    environmentRoot.VeryGood.weight -= lerpSpeed;
                    break;
                case LevelRank.high:
                    environmentRoot.VeryBad.weight -= lerpSpeed;
                    environmentRoot.Bad.weight -= lerpSpeed;
                    environmentRoot.Good.weight += lerpSpeed;
                    environmentRoot.VeryGood.weight -= lerpSpeed;
                    break;
                case LevelRank.veryhigh:
                    environmentRoot.VeryBad.weight -= lerpSpeed;
                    environmentRoot.Bad.weight -= lerpSpeed;
                    environmentRoot.Good.weight -= lerpSpeed;
                    environmentRoot.VeryGood.weight += lerpSpeed;
                    break;
            }
            // Each weight is clamped to 0..1 so that repeated frames cannot push it past its
            // limits.
            environmentRoot.VeryBad.weight = Mathf.Clamp01(environmentRoot.VeryBad.weight);
            environmentRoot.Bad.weight = Mathf.Clamp01(environmentRoot.Bad.weight);
            environmentRoot.Good.weight = Mathf.Clamp01(environmentRoot.Good.weight);
            environmentRoot.VeryGood.weight = Mathf.Clamp01(environmentRoot.VeryGood.weight);

            // A volume is enabled only while its weight is above zero.
            environmentRoot.VeryBad.enabled = environmentRoot.VeryBad.weight > 0;
            environmentRoot.Bad.enabled = environmentRoot.Bad.weight > 0;
            environmentRoot.Good.enabled = environmentRoot.Good.weight > 0;
            environmentRoot.VeryGood.enabled = environmentRoot.VeryGood.weight > 0;

        }
        public void OnAuraChange(LevelRank lastState, LevelRank currentState)
        {
            OnAuraChanged?.Invoke();
            if (!isInitState)
            {
                isInitState = true;
                return;
            }
            Module<InfluenceModule>.Instance.CalculateOtherModifyer();
            // A box is created only when none is held, and its emote is chosen from the rank at
            // that moment. Later changes only replace its text.
            if (currentBox == null)
            {
                currentBox = CommonMessageBox.NewSoftMessageBoxV2(
                    "",
                    "",
                    SpriteTable.GetLevelRankEmote(currentState));
            }
            // LevelRank values are compared as ordered numbers. A higher rank shows the raised
            // message, a lower one the lowered message, and an equal rank leaves the text
            // unchanged.
            if (lastState < currentState)
            {                                          
                currentBox.InfoMessage.text = I18nMgr.GetFormartText("学园整体满意度提高", "学园的满意度提高了，当前为:{0}。", Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionText);
            }
            else if (lastState > currentState) 
            {
                currentBox.InfoMessage.text = I18nMgr.GetFormartText("学园整体满意度降低", "学园的满意度降低了，当前为:{0}。", Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionText);
            }
        }
    }
}
