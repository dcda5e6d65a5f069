/*
 * Shows a fire reminder while the disaster module's fire submodule reports a fire. Start
 * subscribes Check to both the new-fire and fire-end events, and OnDestroy removes both, so
 * visibility is re-evaluated whenever a fire starts or ends. When a fire exists, Check plays the
 * tween forward and sets ShowReminder. GetTipsData builds a localized text tip only in that case,
 * and a click focuses the fire.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs
{
    public class FireReminder :ReminderUIBase
    {
        public UnityExtensions.Tween.TweenPlayer tween;

        int i;
        public void Start()
        {
            Module<DisasterModule>.Instance.FireModule.OnNewFireHappened += Check;
            Module<DisasterModule>.Instance.FireModule.OnFireEnd += Check;
            // ShowReminder starts false, and the immediate Check picks up a fire that was already
            // burning before this component subscribed.
            ShowReminder = false;
            Check();
        }

        private void OnDestroy()
        {
            Module<DisasterModule>.Instance.FireModule.OnNewFireHappened -= Check;
            Module<DisasterModule>.Instance.FireModule.OnFireEnd -= Check;
        }

        public override void Check()
        {
            if (Module<DisasterModule>.Instance.FireModule.hasFire)
            {
                tween.SetForwardDirectionAndEnabled();
                ShowReminder = true;
            }
            else
            {
                ShowReminder = false;
            }
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            if (Module<DisasterModule>.Instance.FireModule.hasFire)
            {
                return TipsUtility.GetTextTips(
                    Framework.I18nMgr.GetFormartText(
                        "发生火灾", 
                        "失火了！"
                        )
                    );
            }

            return null;
        }

        public override void OnClick()
        {
            Module<DisasterModule>.Instance.FireModule.Focus();
        }

    }

}
