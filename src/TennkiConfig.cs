/*
 * Weather table: yearly and daily temperature curves plus a list of per-weather entries, each with
 * icons, colour, a probability curve, temperature, environment settings, dialogue and rain
 * settings.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.DialogueNs;
using UnityEngine;

[CreateAssetMenu(fileName = "New TennkiConfig", menuName = "DataTable/MapData/TennkiConfig")]
public class TennkiConfig : ScriptableObject {
    public AnimationCurve YeartemperatureCurve;
    public AnimationCurve DaytemperatureCurve;
    /// <summary>
    /// Unity stores enum fields by integer value, so reordering or inserting entries changes which
    /// weather existing assets refer to.
    /// </summary>
    public enum Weather
    {
        sunshine, //晴天
        cloudy, //多云
        overcast, //阴天
        sprinkle, //小雨
        rin, //中雨
        rinstorm, //暴雨
        typhoon, //台风
        snow, //大雪
        fog, //雾霭
    }

    [Serializable]
    public class WeatherConfig {
        public Sprite dayIcon;

        public Sprite nightIcon;
        public Color color;
        public Weather weather;
        public AnimationCurve probability;
        public float temperature;

        public EnvironmentConfig EnvironmentConfig;
        public DialogueConfig[] talk;
        public bool isRain; //是否有下雨效果
        public float rainIntensity; //雨的强度

        /// <summary>
        /// Replaces probability with a new curve of five keys at 0, 28, 56, 84 and 112, all with
        /// value 0.
        /// </summary>
        private void GP() {
            probability = new AnimationCurve();
            probability.AddKey(0f, 0f);
            probability.AddKey(28f, 0f);
            probability.AddKey(56f, 0f);
            probability.AddKey(84f, 0f);
            probability.AddKey(112f, 0f);
        }
    }

    public List<WeatherConfig> WeatherConfigs;
}
