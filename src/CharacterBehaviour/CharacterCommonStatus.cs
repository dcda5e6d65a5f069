/*
 * Holds one character status as configured data (keys, localized text, button configs, balloon
 * keys, emote indices, scene icon, priority and duration) and applies or removes its visible
 * effects on the assigned character. StartStatus creates a balloon when a balloon key is set,
 * binds every button config and the scene icon to the character, and overrides the eye or mouth
 * appearance when asked. EndStatus destroys the balloon and hides the scene icon. The character
 * property must be set before StartStatus, since every step there reads it.
 */
using Zennerix;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using System;
using Zennerix.GameItemSystem;
using UnityEngine.InputSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.DisasterNs;

namespace CharacterBehaviour{
    public class CharacterCommonStatus : CharacterStatus
    {
            public string key => _key;
		
        public string _key;
	    /// <summary>
	    /// Paired with _textCmoounicateData below; textCmoounicateData combines the two.
	    /// </summary>
	    [UniqueId]
        public string _textCmoounicateDataI18nKey;
        [I18nText]
        public string _textCmoounicateData;
        public float priority => _priority;
        [I18nText(true)]
        public CharacterButtonConfig[] _ButtonsConfig;

        [NonSerialized]
        [HideInInspector]
        public BalloonBaseComponent Balloon;
        public SceneIconElementGroup sceneiconEffect;

        public float _priority;
        public string balloonKey;
        public string emoteBalloonKey;
        public Emote emote;
        public Emote GetEmote => emote;
        public float _duration = -1f;
        public float duration => _duration;
        public float StartTime { get; set; }

        /// <summary>
        /// Only values greater than 0 are applied in StartStatus, so the default -1 (or 0) leaves
        /// the character's eye unchanged; mouseEmote follows the same rule.
        /// </summary>
        public int eyeEmote = -1;
        public int mouseEmote = -1;
        /// <summary>
        /// A new I18nText is built from the key and the stored text on every read, so the result is
        /// never cached here.
        /// </summary>
        public string textCmoounicateData => new I18nText(_textCmoounicateDataI18nKey, _textCmoounicateData).GetText();
        public CharacterButtonConfig[] ButtonsConfig => _ButtonsConfig;
        public CharacterEntity character { get; set; }
        private void GenBalloon()
        {
            // Skips creation while a balloon is still held, so repeated StartStatus calls do not
            // stack balloons.
            if(!(bool)Balloon)
            {
                // A balloon needs at least one key; with only emoteBalloonKey set, balloonKey1
                // falls back to "EmoteBalloon".
                if(!string.IsNullOrEmpty(balloonKey) || !string.IsNullOrEmpty(emoteBalloonKey))
                {
                    string balloonKey1 = string.IsNullOrWhiteSpace(balloonKey) ? "EmoteBalloon" : balloonKey;
                    BalloonParameter param = new BalloonParameter(character, true, float.MaxValue, balloonKey1, emoteBalloonKey, "Data2", "Data3", true, UILayer.SceneUI, null, null, "", false);
                    // The "RescueBalloon" key takes a pooled instance from DisasterModule, which
                    // gets its parameters through SetData. Every other key is created by
                    // UIBalloonSystem directly from param.
                    if(balloonKey1 == "RescueBalloon")
                    {
                        Balloon = FrameworkNs.Module<DisasterModule>.Instance.rescueBalloonPool.TakeOne();
                        Balloon.SetData(param);
                    }else
                    {
                        Balloon = FrameworkNs.Module<UIBalloonSystem>.Instance.CreateUIBalloon(param);
                    }
                    // Added with +=, so clicking selects and focuses the character unless another
                    // handler later replaces OnClick by plain assignment.
                    Balloon.OnClick += OnClickBalloon;
                        
                }
            }
        }

        void OnClickBalloon()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(character);
                character.Focus();
        }

        /// <summary>
        /// The balloon is created before the buttons and scene icon are bound; the emote and icon
        /// steps dereference character without a null check.
        /// </summary>
        public void StartStatus()
        {
            GenBalloon();
            if (ButtonsConfig != null)
            {
                foreach (var item in ButtonsConfig)
                {
                    item.currentCharacter = character;
                }
            }

            if (eyeEmote > 0)
            {
                // Appearance is copied into a local, changed and assigned back, so the change
                // reaches the character even when Appearance is a value type.
                var info = character.CharacterInfo.Appearance;
                info.Eye = eyeEmote;
                character.CharacterInfo.Appearance = info;
            }

            if (mouseEmote > 0)
            {
                var info = character.CharacterInfo.Appearance;
                info.Mouth = mouseEmote;
                character.CharacterInfo.Appearance = info;
            }

            // The icon is targeted and initialised first, then shown or hidden to match the
            // character's current visibility.
            if (sceneiconEffect != null)
            {
                sceneiconEffect.Target = character;
                sceneiconEffect.Inlt();
                if (character.IsVisible)
                {
                    sceneiconEffect.Show();
                }
                else
                {
                    sceneiconEffect.Hide();
                }
            }
        }
        /// <summary>
        /// Both fields are nulled after cleanup. A later StartStatus then builds a fresh balloon,
        /// but the scene icon stays gone because its reference is dropped here.
        /// </summary>
        public void EndStatus()
        {
            if ((bool)Balloon)
            {
                Balloon.DestroyBalloon();
                Balloon = null;
            }

            if(sceneiconEffect != null)
            {
                sceneiconEffect.Hide();
                sceneiconEffect = null;
            }
        }
    }

}
