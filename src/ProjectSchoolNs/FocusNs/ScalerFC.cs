/*
 * Turns a two-direction navigation input into zoom steps on a Scaler component. The binding is
 * created once in OnInitController from the configured key, whose descriptions label the positive
 * side as zoom in and the negative side as zoom out. Each trigger calls the scaler's OnScroll with
 * plus or minus Speed and with this controller's world position.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/ScalerFC")]
    [FocusProxyTarget(typeof(Scaler), ComponentField = "scaler")]
    public class ScalerFC : FocusController
    {
        [SerializeField]
        [InitComponent]
        private Scaler scaler;
        public Scaler Scaler
        {
            get => scaler;
            set => scaler = value;
        }

        /// <summary>
        /// This is the amount sent to Scaler.OnScroll on each trigger. With the default of 0.1, a
        /// positive press sends 0.1 and a negative press sends -0.1. Only the sign carries the
        /// direction, so a negative Speed would swap zoom in and zoom out.
        /// </summary>
        [SerializeField]
        private float speed = 0.1f;
        public float Speed
        {
            get => speed;
            set => speed = value;
        }

        [SerializeField]
        private KeyConfigRef<NavigateKeyConfig> keyConfig = new()
        {
            KeyConfig = new NavigateKeyConfig(NavigateKeyType.Nav2)
            {
                ActionDescriptionInfo = new ActionDescriptionInfo
                {
                    DescI18n = new I18nText("缩放"),
                    DisplayType = DisplayType.ShowDetails
                },
                NegativeActionDescriptionInfo = new ActionDescriptionInfo
                {
                    DescI18n = new I18nText("缩小"),
                    DisplayType = DisplayType.ShowDetails
                },
                PositiveActionDescriptionInfo = new ActionDescriptionInfo
                {
                    DescI18n = new I18nText("放大"),
                    DisplayType = DisplayType.ShowDetails
                }
            }
        };

        
        public KeyConfigRef<NavigateKeyConfig> KeyConfig
        {
            get => keyConfig;
            set => keyConfig = value;
        }

        private IActionBindHandle<NavigateAB> actionBindHandle;

        protected override void OnInitController()
        {
            actionBindHandle = ReqActionBind<NavigateAB>();
            actionBindHandle.ActionBind.Init(keyConfig);
            actionBindHandle.ActionBind.SetCallback(OnInternalTrigger);
        }

        /// <summary>
        /// The second argument is this controller's own transform position, not the scaler's.
        /// </summary>
        private void OnInternalTrigger(NavigateEventArgs eventargs)
        {
            if (eventargs.IsPositive)
                scaler.OnScroll(speed, transform.position);
            else
                scaler.OnScroll(-speed, transform.position);
        }
    }
}
