/*
 * Drives weather and temperature. On load it picks the weather config from the map style, falling
 * back to the environment config, and on start it rolls a weather and computes a starting
 * temperature. Every fourth hour change rerolls the weather, every month change moves towards
 * sunshine, and every twenty game minutes recomputes the target temperature. OnUpdate eases
 * temperature toward that target and cross-fades the environment weight of the old weather out and
 * the new one in. SetWeather swaps rain music, weather talk and the rain animation state; the
 * archive stores the current weather's list index.
 */
using ProjectSchoolNs;
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs.AssetNs;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.DialogueNs;
using UnityEngine.Rendering;
using Zennerix.Map.Object;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.EnvironmentNs
{
    /// <summary>
    /// 天气炬控制器
    /// </summary>
    public class TennkiModule : Module<TennkiModule>, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// Weight change per unit of dt in the blend; at 0.2 a full fade from 0 to 1 takes 5 units
        /// of dt.
        /// </summary>
        public float LerpSpeed = 0.2f;
        public float Temperature;
        private static readonly int DirPropertyId = Shader.PropertyToID("WindDir");
        private static readonly int IntensityPropertyId = Shader.PropertyToID("WindIntensity");
        public Vector2 WindDir;
        /// <summary>
        /// LastWeater is the weather being faded out and Weater the one being faded in; OnUpdate
        /// sets LastWeater to null once its weight reaches zero.
        /// </summary>
        public TennkiConfig.WeatherConfig LastWeater;
        public TennkiConfig.WeatherConfig Weater;
        public event Action OnWeaterChanged;

        public float targetTemperature;
        public TennkiConfig Config;

        /// <summary>
        /// One shared checker, so adding and removing the rain state always refers to the same
        /// object.
        /// </summary>
        RainStateChecker rainStateChecker = new RainStateChecker();

        protected override void OnLoad()
        {
            base.OnLoad();

            var environmentConfig = GetConfig<EnvironmentModuleConfig>();
            this.Config = environmentConfig.TennkiConfig;
            // from gamemode
            if (Module<GameModeModule>.Instance.MapConfig.mapStyle.tennkiConfig != null)
            {
                Config = Module<GameModeModule>.Instance.MapConfig.mapStyle.tennkiConfig;
            }
            else
            {
                Config = environmentConfig.TennkiConfig;
            }

            // Each month change asks for sunshine with a gradual blend; nothing happens if it is
            // already the current weather or no sunshine entry exists.
            Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnMonthChanged);
        }

        private void OnMonthChanged(int pre, int cur)
        {
            SetWeather(TennkiConfig.Weather.sunshine, immediate:false);
        }

        protected override void OnStart()
        {
            base.OnStart();

            Module<TimeModule>.Instance.OnHourChanged.AddListener(OnHourChanged);
            Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(CalculateTemperature);

            // The weather is rolled before the temperature is computed, since CalculateTemperature
            // reads Weater.temperature; Temperature is then snapped to the target so it does not
            // ease in from zero.
            RandomWeather();
            CalculateTemperature();
            this.Temperature = targetTemperature;

            WindDir = new Vector2(1, 1);
        }

        int hourCounter = 0;
        private void OnHourChanged(int pre, int cur)
        {
            // Counts hour changes and rerolls on every fourth, then restarts the count.
            hourCounter++;
            if (hourCounter >= 4)
            {
                RandomWeather();
                hourCounter = 0;
            }
        }

        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnHourChanged.RemoveListener(OnHourChanged);
            Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(CalculateTemperature);

            base.OnStop();
        }

        /// <summary>
        /// Each weather's probability curve is evaluated at the current day of the year and the
        /// values are passed to ProbabilityTool.GetCurOne, whose returned index selects the
        /// weather.
        /// </summary>
        public void RandomWeather()
        {
            // 生成天气选择概率
            var list = new List<float>();
            var yearDay = Module<TimeModule>.Instance.YearDay;
            for (var i = 0; i < Config.WeatherConfigs.Count; i++)
            {
                list.Add(Config.WeatherConfigs[i].probability.Evaluate(yearDay));
            }

            // 从曲线中选取当前天气
            var index = ProbabilityTool.GetCurOne(list.ToArray());
            var weather = Config.WeatherConfigs[index];


            // SetWeather runs only on a real change, so rolling the same weather keeps the blend
            // and talk block as they are.
            if (Weater != weather)
            {
                SetWeather(weather);
            }

            // 生成风向
            WindDir = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            WindDir = WindDir.normalized;
        }

        /// <summary>
        /// The target is the yearly curve at the current day, plus the daily curve at the day times
        /// the daily curve at the time of day, plus the weather's offset; for example 20 + 2 × 0.5
        /// + (-3) gives 18.
        /// </summary>
        public void CalculateTemperature()
        {
            var yearDay = Module<TimeModule>.Instance.YearDay;
            // 年温度曲线
            targetTemperature = Config.YeartemperatureCurve.Evaluate(yearDay);

            // 当日温度曲线
            targetTemperature +=
                Config.DaytemperatureCurve.Evaluate(yearDay) *
                Config.DaytemperatureCurve.Evaluate(Module<TimeModule>.Instance.normalizedTime);

            targetTemperature += Weater.temperature;
        }


        public void OnUpdate(float dt)
        {
            // The wind direction is pushed to shaders every frame.
            Shader.SetGlobalVector(DirPropertyId, WindDir);

            // Moves a fraction of the gap each frame, proportional to game delta time, so it only
            // approaches the target and stops while game time is paused.
            Temperature = Mathf.Lerp(Temperature, targetTemperature, Module<TimeModule>.Instance.GameDeltaTime * 0.1f);

            // 混合天空盒
            if (LastWeater != null)
            {
                if (LastWeater.EnvironmentConfig != null &&
                    Module<EnvironmentModule>.Instance.config.ContainsKey(LastWeater.EnvironmentConfig))
                {
                    // The outgoing weight drops by dt × LerpSpeed and is clamped to 0..1; at zero
                    // its config is removed and LastWeater is cleared.
                    Module<EnvironmentModule>.Instance.config[LastWeater.EnvironmentConfig] -= dt * LerpSpeed;
                    Module<EnvironmentModule>.Instance.config[LastWeater.EnvironmentConfig] =
                        Mathf.Clamp01(Module<EnvironmentModule>.Instance.config[LastWeater.EnvironmentConfig]);

                    if (Module<EnvironmentModule>.Instance.config[LastWeater.EnvironmentConfig] == 0)
                    {
                        Module<EnvironmentModule>.Instance.RemoveEnvironmentConfig(LastWeater.EnvironmentConfig);

                        LastWeater = null;
                    }
                } else
                {
                    // If the outgoing weather has no environment entry, there is nothing to fade
                    // and it is dropped at once.
                    LastWeater = null;
                }
            }

            if (Weater != null && Weater.EnvironmentConfig != null)
            {
                // The incoming weather's entry is created at weight 0 on first use, then rises by
                // dt × LerpSpeed up to 1.
                if (!Module<EnvironmentModule>.Instance.config.ContainsKey(Weater.EnvironmentConfig))
                {
                    Module<EnvironmentModule>.Instance.config.Add(Weater.EnvironmentConfig, 0);
                }

                Module<EnvironmentModule>.Instance.config[Weater.EnvironmentConfig] += dt * LerpSpeed;
                Module<EnvironmentModule>.Instance.config[Weater.EnvironmentConfig] =
                    Mathf.Clamp01(Module<EnvironmentModule>.Instance.config[Weater.EnvironmentConfig]);
            }
        }

        /// <summary>
        /// Looks up the config for a weather kind; the loop does not stop early, so if several
        /// entries share the kind the last one wins, and if none match nothing changes.
        /// </summary>
        public void SetWeather(TennkiConfig.Weather weather, bool immediate = false)
        {
            TennkiConfig.WeatherConfig weatherConfig = null;

            foreach (var config in Config.WeatherConfigs)
            {
                if (config.weather == weather)
                {
                    weatherConfig = config;
                }
            }

            if (weatherConfig != null)
            {
                SetWeather(weatherConfig, immediate);
            }
        }

        private void SetWeather(TennkiConfig.WeatherConfig currentConfig, bool immediate = false)
        {
            // 如果已经是当前天气，不重复设置
            if (Weater == currentConfig)
                return;

            // 清理上一次的天气
            if (LastWeater != null && LastWeater.EnvironmentConfig != null &&
                Module<EnvironmentModule>.Instance.config.ContainsKey(LastWeater.EnvironmentConfig))
            {
                // Any fade still running from the change before this one is cut off: its weight is
                // zeroed and its config removed before the current weather becomes the outgoing
                // one.
                Module<EnvironmentModule>.Instance.config[LastWeater.EnvironmentConfig] = 0;
                Module<EnvironmentModule>.Instance.RemoveEnvironmentConfig(LastWeater.EnvironmentConfig);
            }

            LastWeater = Weater;
            Weater = currentConfig;

            // Rainstorm, typhoon and sprinkle switch on rainy-day music; every other weather
            // switches it off.
            if (currentConfig.weather == TennkiConfig.Weather.rinstorm || currentConfig.weather == TennkiConfig.Weather.typhoon || currentConfig.weather == TennkiConfig.Weather.sprinkle)
            {
                Singleton<BGMManager>.Instance.SetRainyDay(true);
            }
            else
            {
                Singleton<BGMManager>.Instance.SetRainyDay(false);
            }

            if (immediate)
            {
                // Immediate skips the fade-in by setting the new weather's weight to 1 at once;
                // the outgoing weather still fades normally.
                Module<EnvironmentModule>.Instance.config[currentConfig.EnvironmentConfig] = 1f;
            }

            // The previous weather talk is removed before the new block is built, so only one
            // "WeatherTalk" block is registered at a time.
            Module<TalkModule>.Instance.RemoveTalkBlockFuncation("WeatherTalk");

            // 添加新天气的对话
            TalkModule.TalkBlock talkBlock = new();
            // The block copies the new weather's dialogue lines and applies only to students.
            talkBlock.config = new DialogueConfig[Weater.talk.Length];
            talkBlock.duration = 99999f;
            talkBlock.staticWeight = 1;
            talkBlock.keyName = "WeatherTalk";
            talkBlock.jobMask = CharacterJobType.student;

            for (int i = 0; i < Weater.talk.Length; i++)
            {
                talkBlock.config[i] = Weater.talk[i];
            }
            
            // The rain animation state is added for rainy weather and removed otherwise.
            if (currentConfig.isRain)
            {
                Module<CharacterModule>.Instance.CharacterAnimationStateSubModule.TryAddState(rainStateChecker);
            }
            else
            {
                Module<CharacterModule>.Instance.CharacterAnimationStateSubModule.TryRemoveState(rainStateChecker);
            }

            Module<TalkModule>.Instance.AddTalkBlockFuncation(talkBlock, "", null);

            OnWeaterChanged?.Invoke();
        }

        public void OnLoadArchive(ArchiveContext archiveContext)
        {
            // New archives keep the weather rolled at start; a negative index means nothing was
            // saved.
            if (archiveContext.IsNewArchive)
                return;

            TennkiModuleArchiveData data = archiveContext.GetData<TennkiModuleArchiveData>();

            if (data.WeatherConfigId < 0)
                return;

            // The index is looked up in the current config's list, so it only restores the same
            // weather if that list has the same order as when saved.
            if (CollectionUtility.TryGetValue(Config.WeatherConfigs, data.WeatherConfigId,
                    out TennkiConfig.WeatherConfig weatherConfig))
                SetWeather(weatherConfig);
        }

        public void OnSaveArchive(ArchiveContext archiveContext)
        {
            if (Config == null || Config.WeatherConfigs == null)
                return;

            var data = archiveContext.GetData<TennkiModuleArchiveData>();

            // Saves the current weather's index in the list; IndexOf gives -1 when Weater is null
            // or not in it, which loading then ignores.
            data.WeatherConfigId = Config.WeatherConfigs.IndexOf(Weater);
        }
    }

    [ArchiveDataIdentity("Env.Tennki")]
    [Serializable]
    public class TennkiModuleArchiveData : ArchiveData
    {
        public int WeatherConfigId;
    }
}
