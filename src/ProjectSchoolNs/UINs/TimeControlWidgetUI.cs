/*
 * Lets the player set the simulation speed with five buttons or with input, and shows the result.
 * Button clicks call SetTimeSpeed directly, while input events and the public SwitchTime and
 * PauseTime go through OnControlTime, which first checks rest, cutscene, lock and game-state
 * conditions. Each speed change raised by TimeModule shows a localized tip and refreshes the
 * button states, and RefreshTimeButton also runs every frame. lastPauseTimeSpeed is shared by both
 * paths and holds the speed to restore when pause is toggled off.
 */
using Cinemachine;
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.TimeNs;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class TimeControlWidgetUI : MonoBehaviour
    {
        [SerializeField] private Button psuse;
        [SerializeField] private Button speed1;
        [SerializeField] private Button speed2;
        [SerializeField] private Button speed3;
        [SerializeField] private Button speed4;
        
        [SerializeField] private GameObject lockGo;
        /// <summary>
        /// Speed to resume when pause is toggled off. It is written when OnControlTime pauses, and
        /// by SetTimeSpeed for any speed other than pause.
        /// </summary>
        private SimulationSpeed lastPauseTimeSpeed;

        private void Awake()
        {
            // These integers go through SimulationSpeed.ConvertTo in SetTimeSpeed, which is a
            // separate mapping from the state numbers that OnControlTime switches on.
            psuse.onClick.AddListener(() => { SetTimeSpeed(0); });
            speed1.onClick.AddListener(() => { SetTimeSpeed(1); });
            speed2.onClick.AddListener(() => { SetTimeSpeed(2); });
            speed3.onClick.AddListener(() => { SetTimeSpeed(4); });
            speed4.onClick.AddListener(() => { SetTimeSpeed(5); }); 

            // This is subscribed in Awake, not in OnEnable, so speed tips keep showing while the
            // widget is disabled.
            Module<TimeModule>.Instance.OnSimulationSpeedChanged += NotifyTimeChanged;
        }

        /// <summary>
        /// Shows a localized tip naming the new speed; Custom and unknown types show nothing.
        /// </summary>
        private void NotifyTimeChanged(SimulationSpeed obj)
        {
            switch (obj.Type)
            {
                case SimulationSpeedType.NoSpeed:
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("暂停"));
                    break;
                case SimulationSpeedType.Normal:
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("一倍速"));
                    break;
                case SimulationSpeedType.Double:
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("二倍速"));
                    break;
                case SimulationSpeedType.Quadruple:
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("四倍速"));
                    break;
                case SimulationSpeedType.SlowDown:
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("慢速"));
                    break;
                case SimulationSpeedType.Custom:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handlers added here are removed in OnDisable, so the widget reacts to locks, speed
        /// changes and time input only while it is enabled. The refresh syncs the buttons with any
        /// speed change made while the widget was hidden.
        /// </summary>
        private void OnEnable()
        {
            Module<TimeModule>.Instance.OnSimulationSpeedChanged += OnSimulationSpeedChanged;
            Module<TimeModule>.Instance.OnTimeLockChanged += OnTimeLockChanged;
            Module<InputModule>.Instance.OnControlTime += OnControlTime;
            RefreshTimeButton();
        }

        private void OnDisable()
        {
            Module<InputModule>.Instance.OnControlTime -= OnControlTime;
            Module<TimeModule>.Instance.OnSimulationSpeedChanged -= OnSimulationSpeedChanged;
            Module<TimeModule>.Instance.OnTimeLockChanged -= OnTimeLockChanged;
        }

        private void OnTimeLockChanged(bool isLock)
        {
            RefreshTimeButton();
        }

        private void OnSimulationSpeedChanged(SimulationSpeed simulationSpeed)
        {
            RefreshTimeButton();
        }

        /// <summary>
        /// Maps an input state to a speed: 0 toggles pause, 1 is Normal, 2 is Double, 4 is
        /// Quadruple and 5 is SlowDown; any other value does nothing. The guards below return
        /// without any change while resting, under either cutscene flag, under a time or
        /// time-control lock, or when the current game state implements ICanControlTime and reports
        /// CanControl as false.
        /// </summary>
        private void OnControlTime(int state)
        {
            if (Module<TimeModule>.Instance.IsRest)
            {
                return;
            }

            if (Module<UIModule>.Instance.isCutSceneNew)
            {
                return;
            }

            if (Module<CutsceneModule>.Instance.IsInCutScene)
            {
                return;
            }

            if (Module<TimeModule>.Instance.IsTimeLock)
            {
                return;
            }

            if (Module<TimeModule>.Instance.IsTimeControlLock)
            {
                return;
            }

            if (Module<GameStateModule>.Instance.currentState != null &&
                Module<GameStateModule>.Instance.currentState is ICanControlTime _stateCanControlTime)
            {
                if (!_stateCanControlTime.CanControl)
                {
                    return;
                }
            }

            switch (state)
            {
                case 0: //暂停

                    SimulationSpeed simulationSpeed = Module<TimeModule>.Instance.SimulationSpeed;
                    switch (simulationSpeed.Type)
                    {
                        // Resuming from pause restores the remembered speed, or Normal if the
                        // remembered speed is itself a pause, so the toggle never leaves time
                        // stopped.
                        case SimulationSpeedType.NoSpeed:
                        {
                            if (lastPauseTimeSpeed.Type == SimulationSpeedType.NoSpeed)
                            {
                                Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.Normal));
                                Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
                            }
                            else
                            {
                                Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(lastPauseTimeSpeed.Type));
                                Module<TimeModule>.Instance.SetSimulationSpeed(lastPauseTimeSpeed);
                            }
                            break;
                        }
                        // Pausing from any running speed remembers that speed first so the next
                        // toggle resumes it; for example, Double, then pause, then Double again.
                        default:
                        {
                            Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.Quadruple));
                            lastPauseTimeSpeed = simulationSpeed;

                            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.NoSpeed);
                            break;
                        }
                    }

                    break;
                case 1: //一倍速
                    Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.Normal));
                    Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
                    break;
                case 2: //两倍速
                    Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.Double));
                    Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Double);
                    break;
                case 5: //慢速
                    Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.SlowDown));
                    Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.SlowDown);
                    break;
                case 4: //四倍速
                    Singleton<AudioManager>.Instance.PlayOneShot(GetSpeedSFX(SimulationSpeedType.Quadruple));
                    Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Quadruple);
                    break;
            }
        }

        /// <summary>
        /// Remembers any non-pause speed before applying it, so a later pause toggle through
        /// OnControlTime resumes the speed last chosen by button. Unlike OnControlTime, this checks
        /// no lock, rest or cutscene state.
        /// </summary>
        private void SetTimeSpeed(int speed)
        {
            if (SimulationSpeed.ConvertTo(speed).Type != SimulationSpeedType.NoSpeed)
            {
                lastPauseTimeSpeed = SimulationSpeed.ConvertTo(speed);
            }

            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeed.ConvertTo(speed));
        }

        private void Update()
        {
            RefreshTimeButton();
        }

        /// <summary>
        /// Steps to the next speed in the cycle Normal, Double, Quadruple, paused, SlowDown, then
        /// back to Normal; Custom also leads to Normal. Each step goes through OnControlTime, so
        /// the same guards can block it. When time is paused, this goes to SlowDown instead of
        /// resuming the remembered speed.
        /// </summary>
        public void SwitchTime()
        {
            switch (Module<TimeModule>.Instance.SimulationSpeed.Type)
            {
                case SimulationSpeedType.Normal:
                    OnControlTime(2);
                    break;
                case SimulationSpeedType.Double:
                    OnControlTime(4);
                    break;
                case SimulationSpeedType.Quadruple:
                    OnControlTime(0);
                    break;
                case SimulationSpeedType.Custom:
                    OnControlTime(1);
                    break;
                case SimulationSpeedType.SlowDown:
                    OnControlTime(1);
                    break;
                case SimulationSpeedType.NoSpeed:
                    OnControlTime(5);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Toggles pause through OnControlTime, so it resumes when time is already paused and is
        /// subject to the same guards.
        /// </summary>
        public void PauseTime()
        {
            OnControlTime(0);
        }

        /// <summary>
        /// Disables the button for the speed already in effect, so it can't be pressed again; under
        /// Custom every button stays enabled. The lock overlay shows when a time-control lock, a
        /// time lock or rest is active, which are three of the conditions that make OnControlTime
        /// ignore input.
        /// </summary>
        private void RefreshTimeButton()
        {
            SimulationSpeedType currentSimulationSpeedType = Module<TimeModule>.Instance.SimulationSpeed.Type;

            psuse.interactable = currentSimulationSpeedType != SimulationSpeedType.NoSpeed;
            speed1.interactable = currentSimulationSpeedType != SimulationSpeedType.Normal;
            speed2.interactable = currentSimulationSpeedType != SimulationSpeedType.Double;
            speed3.interactable = currentSimulationSpeedType != SimulationSpeedType.Quadruple;
            speed4.interactable = currentSimulationSpeedType != SimulationSpeedType.SlowDown;

            lockGo.SetActive(Module<TimeModule>.Instance.IsTimeControlLock || Module<TimeModule>.Instance.IsTimeLock || Module<TimeModule>.Instance.IsRest);
        }

        /// <summary>
        /// Maps a speed to the sound event path played on a change. SlowDown reuses the normal play
        /// sound, and Custom or any unknown type yields null.
        /// </summary>
        private string GetSpeedSFX(SimulationSpeedType speed)
        {
            switch (speed)
            {
                case SimulationSpeedType.NoSpeed:
                    return "event:/UI/Clock/StopTime";
                case SimulationSpeedType.Normal:
                    return "event:/UI/Clock/PlayTime";
                case SimulationSpeedType.SlowDown:
                    return "event:/UI/Clock/PlayTime";
                case SimulationSpeedType.Double:
                    return "event:/UI/Clock/SpeedUp";
                case SimulationSpeedType.Quadruple:
                    return "event:/UI/Clock/SpeedUpTwise";
            }

            return null;
        }
    }
}
