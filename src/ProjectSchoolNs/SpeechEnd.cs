/*
 * Shows the result screen after a speech. SetData copies the level names, level colours and final
 * atmosphere from a SpeechPanel, then adds one EffectBar per buff with a non-zero delta. The
 * atmosphere setter refreshes the fill bar, score text, level label, description and background
 * colour. The close button destroys the whole screen.
 */
using Helpers2;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.MissionSystem;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;

namespace ProjectSchoolNs
{
    class SpeechEnd : SingletonMonoBehaviour<SpeechEnd>
    {
        /// <summary>
        /// Denominator shown in the score text; the atmosphere itself is stored as 0..1.
        /// </summary>
        const int max = 100;

        public CommonButton closeButton;
        [SerializeField] RectTransform buffPanel;

        [SerializeField] Image valueSlider;
        [SerializeField] TextMeshProUGUI valueText;

        [SerializeField] TextMeshProUGUI levelText;
        [SerializeField] Image levelBackground;

        [SerializeField] TextMeshProUGUI discribe;

        [System.NonSerialized] public I18nText[] levelNames;
        [System.NonSerialized] public Color[] levelColors;

        public I18nText[] EffectCountI18n => TextTable.GlobalTable.EffectCountI18n;
        float _atmosphere;
        public float atmosphere
        {
            get => _atmosphere;
            set
            {
                value = Mathf.Clamp01(value);
                _atmosphere = value;

                this.valueSlider.fillAmount = value;
                // The score truncates, so 0.999 shows 99/100.
                this.valueText.text = $"{(int)(value * 100)}/{max}";

                // Four bands of 0.25: 0.6 gives level 2, and exactly 1.0 gives 4, which is capped
                // to 3.
                int level = (int)(value / 0.25f);
                if (level > 3)
                {
                    level = 3;
                }
                // A null levelNames makes the comparison false, so the label and description are
                // left unchanged.
                if (this.levelNames?.Length > level)
                {
                    this.levelText.text = this.levelNames[level].GetText();

                    this.discribe.text = FrameworkNs.Framework.I18nMgr.GetFormartText("key演讲结束获得buff", "因为本次演讲{0},听众获得正面效果的概率：{1}", this.levelNames[level].GetText(), this.EffectCountI18n[level].GetText());
                }
                if (this.levelColors?.Length > level)
                {
                    // The colour goes through ReplateA(1) before it is used.
                    this.levelBackground.color = this.levelColors[level].ReplateA(1);
                }

            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Closing destroys the screen's own game object rather than hiding it.
            this.closeButton.button.onClick.AddListener(() =>
            {
                Helpers.DestroySelf(this.gameObject);
            });
        }

        public void SetData(SpeechPanel speechPanel)
        {
            // Names and colours must be set before atmosphere, because the atmosphere setter reads
            // them.
            this.levelNames = speechPanel.levelNamesI18n;
            this.levelColors = speechPanel.levelColors;
            this.atmosphere = speechPanel.atmosphere;

            foreach ((CharacterEventEffect buff, int delta) in speechPanel.buffs)
            {
                // Buffs whose delta is zero get no bar.
                if (delta != 0)
                {
                    var bar = UnityEngine.Object.Instantiate(Zennerix.ObjectTable.GetUIData("EffectBar"), this.buffPanel);
                    bar.GetComponent<EffectBar>().SetData(buff, delta);
                }
            }
        }




    }



}
