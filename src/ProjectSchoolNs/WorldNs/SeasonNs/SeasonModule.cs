/*
 * Sets the current season from the game month and applies it. SeasonModule subscribes to
 * TimeModule month changes in OnLoad, picks the map style's SeasonConfig or the asset's default,
 * applies the current month once the map has loaded, and removes the listener on unload. Each
 * change updates listeners, a global shader value and every configured modifier.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs.MapNs;
namespace ProjectSchoolNs.WorldNs.SeasonNs
{
   [CreateAssetMenu(menuName = "DataTable/MapData/SeasonModuleConfig", fileName = "SeasonModuleConfig")]
   public class SeasonModuleConfig : ScriptableObject, IConfig
   {
   public SeasonConfig DefaultSeasonConfig;
   }
   public class SeasonModule : MapSubModule
   {
       public Season CurrentSeason => currentSeason;
       private SeasonModuleConfig seasonModuleConfig;
       /// <summary>
       /// The property id is looked up once and reused for every SetGlobalFloat call.
       /// </summary>
       private static readonly int SeasonPropertyId = Shader.PropertyToID("Season");
       private SeasonConfig seasonConfig;
       private Season currentSeason;
       public Action<Season> OnSeasonChanged;
       protected override void OnLoad()
       {
           base.OnLoad();
           seasonModuleConfig = GetConfig<SeasonModuleConfig>();
           Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnMonthChanged);
           //Get Remote or Default
           seasonConfig = Module<GameModeModule>.Instance.MapConfig.mapStyle.seasonModuleConfig;
           if (seasonConfig==null)
           {
               seasonConfig = seasonModuleConfig.DefaultSeasonConfig;
           }
       }

       protected override void OnLoadMapCompleted()
       {
           base.OnLoadMapCompleted();
           // Applies the season for the current month right after load, because month-change
           // events only arrive when the month later changes.
           OnMonthChanged(0, Module<TimeModule>.Instance.TimePoint.Month);
       }

       protected override void OnUnload()
       {
           base.OnUnload();
           Module<TimeModule>.Instance.OnMonthChanged.RemoveListener(OnMonthChanged);

       }

       private void OnMonthChanged(int pre, int cur)
       {
           // Months map to seasons by cur - 1, e.g. month 1 gives Season value 0 and month 3 gives
           // 2.
           SetSeason((Season)(cur-1));
       }

       public void SetSeason(Season season)
       {
           currentSeason = season;
           OnSeasonChanged?.Invoke(currentSeason);
           // The shader receives the enum's numeric value as a float.
           Shader.SetGlobalFloat(SeasonPropertyId, (float)season);//设置全局 Shader 属性
           foreach (var seasonModifierBlock in seasonConfig.SeasonModifiers)
           {
               // Null blocks and blocks with no modifiers are skipped; seasonConfig must already
               // have been set by OnLoad.
               if(seasonModifierBlock!=null)
               if (seasonModifierBlock.Modifiers!= null && seasonModifierBlock.Modifiers.Length>0)
               {
                   foreach (var seasonModifier in seasonModifierBlock.Modifiers)
                   {
                       seasonModifier.Do(season);
                   }
               }
           }
       }
   }
}
