/*
 * A music club that turns each local music score into its own strategy category. On init, on load,
 * and whenever the music editor reports a score changed or deleted, ReadAllMusicScore rebuilds the
 * score runtimes. It reuses runtimes whose category still matches, registers new ones with
 * ClubModule, unregisters stale ones and rewrites StrategyCategoryRuntimes. A score's category is
 * chosen from its instrument types and the club level.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FMODUnity;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MusicEditorNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    public class MusicClub : ClubBase
    {
        private MusicGameConfig musicGameConfig;

        /// <summary>
        /// Current score runtimes, keyed by runtime Id. Each entry stays registered with ClubModule
        /// until a later rebuild drops it.
        /// </summary>
        private Dictionary<long, MusicClubStrategyCategoryRuntime> strategyCategoryRuntimes = new();

        public MusicGameConfig MusicGameConfig => musicGameConfig;
        public override ClubMiniGameConfig MiniGameConfig => musicGameConfig;

        protected override void OnInit()
        {
            base.OnInit();
            // The config must be set before ReadAllMusicScore runs, because it is read when
            // choosing categories.
            musicGameConfig = Framework.ConfigMgr.GetConfig<MusicGameConfig>();
            Module<MusicEditorModule>.Instance.OnMusicScoreChanged += OnMusicScoreChanged;
            Module<MusicEditorModule>.Instance.OnMusicScoreDeleted += OnMusicScoreDeleted;
            ReadAllMusicScore();
        }

        protected override void OnLoad(ClubDataPO clubDataPo)
        {
            base.OnLoad(clubDataPo);
            // Rebuilt after base.OnLoad, so the category choice sees whatever Level the base state
            // holds at that point.
            ReadAllMusicScore();
        }

        public bool TryGetMusicScore(IClubStrategyRuntime strategyRuntime, out MusicScore musicScore)
        {
            // Succeeds only when both the strategy and its category are music runtimes. The score
            // comes from the category, so all strategies of one category share a score.
            if (strategyRuntime is MusicClubStrategyRuntime musicClubStrategyRuntime
                && musicClubStrategyRuntime.Category is MusicClubStrategyCategoryRuntime musicClubStrategyCategoryRuntime)
            {
                musicScore = musicClubStrategyCategoryRuntime.MusicScore;
                return true;
            }

            musicScore = null;
            return false;
        }

        private void ReadAllMusicScore()
        {
            // The previous runtimes move into a pooled map and the field is emptied. The loop then
            // refills the field with current scores only, and whatever remains in the pooled map
            // is stale.
            using var table = CollectionPool.GetCollectionScope(out Dictionary<long, MusicClubStrategyCategoryRuntime> strategyCategoryRuntimes);
            strategyCategoryRuntimes.AddRange(this.strategyCategoryRuntimes);
            this.strategyCategoryRuntimes.Clear();

            foreach (var musicScore in Module<MusicEditorModule>.Instance.MusicScoreDict.Values.Where(t=>t.Location.IsLocal))
            {
                // A score whose Id is 0 gets no runtime.
                if (musicScore.Id == 0)
                    continue;

                var musicScoreCategory = GetMusicScoreCategory(musicScore);
                // A runtime whose category changed is unregistered and cleared from the variable, so
                // it is rebuilt below with the new category.
                if (strategyCategoryRuntimes.Remove(musicScore.Id, out var musicScoreCategoryRuntime)
                    && musicScoreCategory != musicScoreCategoryRuntime.StrategyCategory)
                {
                    Module<ClubModule>.Instance.UnregisterStrategyCategoryRuntime(musicScoreCategoryRuntime);
                    musicScoreCategoryRuntime = null;
                }

                if (musicScoreCategoryRuntime == null)
                {
                    musicScoreCategoryRuntime = new MusicClubStrategyCategoryRuntime(this, musicScore, musicScoreCategory);
                    Module<ClubModule>.Instance.RegisterStrategyCategoryRuntime(musicScoreCategoryRuntime);
                }

                this.strategyCategoryRuntimes[musicScoreCategoryRuntime.Id] = musicScoreCategoryRuntime;
            }

            // Leftovers belong to scores that are gone, no longer local, or now have Id 0. For
            // example, previous A and B with current A and C: A is reused, C is created, and B is
            // unregistered here.
            foreach (var musicScoreCategoryRuntime in strategyCategoryRuntimes.Values)
            {
                Module<ClubModule>.Instance.UnregisterStrategyCategoryRuntime(musicScoreCategoryRuntime);
            }
            // Cleared before the scope returns the dictionary to the pool.
            strategyCategoryRuntimes.Clear();

            using var listScope = CollectionPool.GetCollectionScope(out List<IClubStrategyCategoryRuntime> list);
            // Runtimes already in StrategyCategoryRuntimes are kept unless they are score runtimes
            // no longer current, and new ones are added only when their Id is not there yet.
            if (StrategyCategoryRuntimes != null)
                list.AddRange(StrategyCategoryRuntimes.Where(t => t is not MusicClubStrategyCategoryRuntime runtime
                    || this.strategyCategoryRuntimes.ContainsValue(runtime)));
            
            // Adds each current score runtime whose Id is not already in the list, so a kept
            // runtime with the same Id is not added twice.
            foreach (var (id, musicScoreCategoryRuntime) in this.strategyCategoryRuntimes)
            {
                if (!list.Any(t => t.Id == musicScoreCategoryRuntime.Id))
                {
                    list.Add(musicScoreCategoryRuntime);
                }
            }

            StrategyCategoryRuntimes = list.ToArray();
        }

        private ClubStrategyCategory GetMusicScoreCategory(MusicScore musicScore)
        {
            // Counts scored tracks per instrument type. Tracks whose InstrumentId resolves to no
            // instrument are skipped.
            using var table = CollectionPool.GetCollectionScope(out Dictionary<InstrumentalTypes, int> dictionary);

            var category = musicGameConfig.ClubStrategyCategory;

            foreach (var instrumentalScore in musicScore.MusicScoreData)
            {
                var instrument = Module<MusicEditorModule>.Instance.GetInstrument(instrumentalScore.InstrumentId);
                if (instrument == null)
                    continue;

                dictionary.TryGetValue(instrument.type, out int count);
                count++;
                dictionary[instrument.type] = count;
            }

            if (dictionary.Count > 0)
            {
                // Types are tried from most to least used, and ties follow the dictionary's
                // enumeration order. The first map entry for a type whose category's first
                // strategy is unlocked at Level wins. For example, counts A:3 and B:1, with A's
                // category needing level 5 at club level 2, fall through to B.
                foreach (var (instrumentalTypes, count) in dictionary.OrderByDescending(t => t.Value))
                {
                    foreach (var strategyInstrumentalTypeMap in musicGameConfig.StrategyInstrumentalTypeMap)
                    {
                        if (strategyInstrumentalTypeMap.InstrumentalTypes == instrumentalTypes)
                        {
                            var clubStrategies = strategyInstrumentalTypeMap.ClubStrategyCategory.Strategies;
                            // Only the first strategy's UnlockLevel is checked, and categories
                            // with no strategies are skipped.
                            if (clubStrategies is { Length: > 0 } && clubStrategies[0].UnlockLevel <= Level)
                            {
                                return strategyInstrumentalTypeMap.ClubStrategyCategory;
                            }
                        }
                    }
                }
            }

            // The fallback when nothing matched or no instrument was found.
            return category;
        }

        protected override void OnShutdown()
        {
            Module<MusicEditorModule>.Instance.OnMusicScoreChanged -= OnMusicScoreChanged;
            Module<MusicEditorModule>.Instance.OnMusicScoreDeleted -= OnMusicScoreDeleted;
            base.OnShutdown();
        }

        private void OnMusicScoreChanged(MusicScore musicScore)
        {
            // Any change or deletion rebuilds every score runtime, not just the one passed in.
            ReadAllMusicScore();
        }

        private void OnMusicScoreDeleted(MusicScore musicScore)
        {
            ReadAllMusicScore();
        }
    }
}
