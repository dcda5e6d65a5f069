/*
 * Holds every known score in a table keyed by MUV (location plus id), together with the instrument
 * configs. Player scores come from JSON files in a persistent folder, and mod scores come from mod
 * assets. OnLoad fills both tables and subscribes to mod asset additions and removals, and
 * OnUnload unsubscribes and clears the scores. Saving writes player scores to disk but only
 * updates memory for mod scores, and listeners hear of changes and deletions through events. It
 * also opens the editor and list panels and creates players that are already playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using ModFrameworkNs.Publish;
using Newtonsoft.Json;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.MusicEditorNs;
using UnityEngine;
using Zennerix;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 乐谱与乐器：玩家的乐谱存为 persistentDataPath/MusicScores/{Id}.json，模组里的乐谱随模组加入；
    /// 乐器从 Resources/MusicEditor/Instruments 读取；负责打开编辑界面和创建播放器
    /// </summary>
    [ModuleScene((int)Scene.Game)]
    public class MusicEditorModule : Module<MusicEditorModule>
    {
        private const string InstrumentsResourcesPath = "MusicEditor/Instruments";
        private const string ScoresFolderName = "MusicScores";

        /// <summary>
        /// The key includes the location, so a player score and a mod score with the same Id do not
        /// collide.
        /// </summary>
        private readonly Dictionary<MUV<long>, MusicScore> musicScoreDict = new Dictionary<MUV<long>, MusicScore>();
        private readonly Dictionary<long, InstrumentalConfig> instrumentalConfigDic = new Dictionary<long, InstrumentalConfig>();

        public IReadOnlyDictionary<MUV<long>, MusicScore> MusicScoreDict => musicScoreDict;

        public IReadOnlyDictionary<long, InstrumentalConfig> InstrumentalConfigDic => instrumentalConfigDic;

        /// <summary>
        /// 乐谱新建或保存后
        /// </summary>
        public event Action<MusicScore> OnMusicScoreChanged;

        public event Action<MusicScore> OnMusicScoreDeleted;

        private static string ScoresFolder => Path.Combine(Application.persistentDataPath, ScoresFolderName);

        protected override void OnLoad()
        {
            base.OnLoad();
            // Instruments sharing an id replace each other; the last one loaded wins.
            instrumentalConfigDic.Clear();
            foreach (var instrument in Resources.LoadAll<InstrumentalConfig>(InstrumentsResourcesPath))
            {
                if (instrument != null)
                {
                    instrumentalConfigDic[instrument.id] = instrument;
                }
            }

            // Cleared before reloading, so a second OnLoad does not keep stale scores.
            musicScoreDict.Clear();
            LoadLocalScores();
            // Mod scores that already exist are added before the subscription below, and each
            // still raises OnMusicScoreChanged.
            var modScores = Singleton<ModManager>.Instance.GameContext.MusicContext.MusicModAssets;
            foreach (var (_, asset) in modScores.AssetDict)
            {
                AddModScore(asset);
            }

            // Subscribed only after the first pass, so no asset is added twice by the event and
            // the loop.
            modScores.OnAdded += OnModScoreAdded;
            modScores.OnRemoved += OnModScoreRemoved;
        }

        protected override void OnUnload()
        {
            var modScores = Singleton<ModManager>.Instance.GameContext.MusicContext.MusicModAssets;
            modScores.OnAdded -= OnModScoreAdded;
            modScores.OnRemoved -= OnModScoreRemoved;
            musicScoreDict.Clear();
            base.OnUnload();
        }

        private void LoadLocalScores()
        {
            if (!Directory.Exists(ScoresFolder))
            {
                return;
            }

            // Only .json files directly in the folder are read, not subfolders.
            foreach (var path in Directory.GetFiles(ScoresFolder, "*.json"))
            {
                try
                {
                    var score = JsonConvert.DeserializeObject<MusicScore>(File.ReadAllText(path));
                    if (score != null)
                    {
                        // Any Location stored in the file is overwritten, so files in this folder
                        // always count as player scores.
                        score.Location = ModLocation.LocalLocation;
                        // Two files with the same Id share a key; the one read last wins.
                        musicScoreDict[score.Muv] = score;
                    }
                }
                catch (Exception e)
                {
                    // A file that cannot be read or parsed is logged and skipped without stopping
                    // the rest.
                    Debug.LogException(e);
                }
            }
        }

        private void OnModScoreAdded(ModAssetLocation location, MusicModAsset asset) => AddModScore(asset);

        private void OnModScoreRemoved(ModAssetLocation location, MusicModAsset asset)
        {
            // The deletion event fires only if the score was actually in the table.
            if (asset.SerializeData != null && musicScoreDict.Remove(asset.SerializeData.Muv))
            {
                OnMusicScoreDeleted?.Invoke(asset.SerializeData);
            }
        }

        private void AddModScore(MusicModAsset asset)
        {
            var score = asset.SerializeData;
            if (score == null)
            {
                return;
            }

            // Location is set before Muv is read, so the key carries the owning mod.
            score.Location = asset.ModLocation;
            musicScoreDict[score.Muv] = score;
            OnMusicScoreChanged?.Invoke(score);
        }

        public InstrumentalConfig GetInstrument(long id)
        {
            return instrumentalConfigDic.TryGetValue(id, out var instrument) ? instrument : null;
        }

        /// <summary>
        /// 新建一首玩家的乐谱并保存
        /// </summary>
        public MusicScore CreateMusic(string musicName, MusicType musicType)
        {
            var score = new MusicScore(musicName, musicType);
            // Saved with notify set, so listeners see the new score at once.
            SaveMusicScore(score, true);
            return score;
        }

        /// <summary>
        /// 保存玩家的乐谱；模组里的乐谱只更新内存
        /// </summary>
        public void SaveMusicScore(MusicScore musicScore, bool notify)
        {
            if (musicScore == null)
            {
                return;
            }

            // The in-memory entry is replaced for every location, including mod scores.
            musicScoreDict[musicScore.Muv] = musicScore;
            if (musicScore.Location.IsLocal)
            {
                Directory.CreateDirectory(ScoresFolder);
                // The file name uses Id alone. ReferenceLoopHandling.Ignore makes Json.NET skip
                // self-references instead of throwing.
                File.WriteAllText(Path.Combine(ScoresFolder, musicScore.Id + ".json"), JsonConvert.SerializeObject(musicScore,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }

            if (notify)
            {
                OnMusicScoreChanged?.Invoke(musicScore);
            }
        }

        public void RemoveMusicScore(MusicScore musicScore)
        {
            // A null score or one not in the table does nothing and raises no event.
            if (musicScore == null || !musicScoreDict.Remove(musicScore.Muv))
            {
                return;
            }

            // Only player scores have a file to delete; mod scores are only dropped from memory.
            if (musicScore.Location.IsLocal)
            {
                var path = Path.Combine(ScoresFolder, musicScore.Id + ".json");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }

            OnMusicScoreDeleted?.Invoke(musicScore);
        }

        /// <summary>
        /// 打开编辑界面编辑这首乐谱
        /// </summary>
        public void EditMusic(MusicScore musicScore)
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<MusicEditPanel>(nameof(MusicEditPanel), UILayer.TopUI);
            // Without the panel nothing happens, and the score is not opened.
            if (!panel)
            {
                return;
            }

            // The panel is pushed as a UI state before the score is opened in it.
            UI_Main.Instance.PushState(panel);
            panel.OpenMusic(musicScore);
        }

        /// <summary>
        /// 打开乐谱列表（新建、编辑、删除）
        /// </summary>
        public void SelectMusicList()
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<CommonMessageBoxMusicCreate>(nameof(CommonMessageBoxMusicCreate), UILayer.TopUI);
            if (panel)
            {
                UI_Main.Instance.PushState(panel);
            }
        }

        /// <summary>
        /// 创建并开始播放；loop 为 true 时循环
        /// </summary>
        public MusicScorePlayer CreateMusicScorePlayer(MusicScore musicScore, bool loop)
        {
            // The player is started before it is returned. The caller owns it and releases it
            // through ReleaseMusicPlayer.
            var player = new MusicScorePlayer(musicScore) { Loop = loop };
            player.Play(true);
            return player;
        }

        public bool TryCreateMusicScorePlayer(MUV<long> muv, bool loop, out MusicScorePlayer player)
        {
            // An unknown MUV gives false and a null player.
            if (musicScoreDict.TryGetValue(muv, out var musicScore))
            {
                player = CreateMusicScorePlayer(musicScore, loop);
                return true;
            }

            player = null;
            return false;
        }

        /// <summary>
        /// 停止播放并清空引用
        /// </summary>
        public void ReleaseMusicPlayer(ref MusicScorePlayer player)
        {
            // Taken by ref so the caller's own variable is cleared after stopping; a null player
            // is allowed.
            player?.Stop();
            player = null;
        }
    }
}
