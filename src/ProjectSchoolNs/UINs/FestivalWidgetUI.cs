/*
 * Shows a festival badge only while a festival runs. On the festival module's start event it
 * stores the config, applies its icon and main color, and activates itself; on the end event it
 * hides itself. The hover tip is built on demand from the stored config.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FestivalWidgetUI : MonoBehaviour,I_Tipsable
    {
        public Image icon;
        public Image background;
        public TipsAgent tipsAgent;
        private FestivalConfig festival;

        /// <summary>
        /// Subscribes here rather than in OnEnable because the object deactivates itself at once.
        /// The handlers must keep firing while it is hidden so that a festival start can reveal it.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);
            Module<FestivalModule>.Instance.onStartFestival += OnStartFestival;
            Module<FestivalModule>.Instance.onEndFestival += OnEndFestival;
            tipsAgent.GetTips += GetTipsData;
        }

        private void OnDestroy()
        {
            if (Module<FestivalModule>.Instance != null)
            {
                Module<FestivalModule>.Instance.onStartFestival -= OnStartFestival;
                Module<FestivalModule>.Instance.onEndFestival -= OnEndFestival;
            }
        }

        private void OnStartFestival(FestivalConfig festival)
        {
            this.festival = festival;
            icon.sprite = festival.icon;
            background.color = festival.mainColor;
            gameObject.SetActive(true);
        }

        private void OnEndFestival(FestivalConfig festival)
        {
            gameObject.SetActive(false);
        }

        public GameObject GetTipsData()
        {
            var ins = Zennerix.ObjectTable.GetUIDataInstanceComponment<FestivalTips>("");
            ins.SetData(festival);
            return ins.gameObject;
        }
    }
}
