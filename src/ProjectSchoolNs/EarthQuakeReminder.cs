/*
 * Shows an earthquake reminder while the disaster module reports an earthquake in progress. Start
 * sets the reminder hidden, hooks Check to both the start and end events and runs it once, so the
 * reminder follows the module from the first frame; OnDestroy unhooks the same handlers. The tip
 * text carries the current magnitude, and clicking the reminder asks the module to focus the
 * earthquake.
 */
using FrameworkNs.UINs;
using Zennerix.Map;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.EarthquakeNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions.Tween;

#nullable enable
namespace ProjectSchoolNs
{
    public class EarthQuakeReminder : ReminderUIBase
    {
        public TweenPlayer tween;
        public EarthquakeModule module => FrameworkNs.Module<DisasterModule>.Instance.EarthquakeModule;
        public void Start()
        {
            module.OnEarthquakeStart += Check;
            module.OnEarthquakeEnd += Check;
            ShowReminder = false;
            Check();
        }
        void OnDestroy()
        {
            module.OnEarthquakeStart -= Check;
            module.OnEarthquakeEnd -= Check;
        }
        public override void Check()
        {
            if (module.isEarthquaking)
            {
                // Rewinding to zero before playing forward replays the entry animation on each
                // check that finds an earthquake, even when a previous run had finished.
                tween.normalizedTime = 0;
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

        public override GameObject? GetTipsData()
        {
            // The magnitude is formatted to one decimal, so 6.48 shows as 6.5; no tip object is
            // produced when no earthquake is active.
            if (module.isEarthquaking)
                return TipsUtility.GetTextTips(FrameworkNs.Framework.I18nMgr.GetFormartText("发生地震", "地震啦！正在发生{0}级地震！", module.TargetMagnitude.ToString(("0.0"))));
            else
                return null;
        }

        public override void OnClick()
        {
            module.Focus();
        }
    }
}
