/*
 * Loads target majors from a config into a dictionary keyed by id. It offers lookups by id, with
 * or without a fallback to a default, and random picks by difficulty. Each TargetMajorItem is a
 * spreadsheet row whose id encodes both difficulty and category. Its requirement is scaled by the
 * game preset's exam difficulty and, optionally, the loop week from GameLoopSpeedModule, and its
 * pass rewards are scaled by the preset's exam reward factor. TargetMajorSelector stores only an
 * id and resolves the item through the module each time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs.ExcelUtilities;
using ProjectSchoolNs.SchoolNs;
using System;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.MajorNs
{
    [Serializable]
    public class TargetMajorItem : I_CustomExcelObject
    {
        [SimpleExcelProperty] public int id;
        [SerializeField] private I18nText nameI18n;
        public Sprite icon;
        [CompoundExcelProperty("req")] public CharacterNs.SecondProperty requirement;
        [CompoundExcelProperty("r1")] public SchoolNs.CurrencyPacket reward1;
        [CompoundExcelProperty("r1l")] public SchoolNs.CurrencyPacket reward1Low;
        [CompoundExcelProperty("r2")] public SchoolNs.CurrencyPacket reward2;
        [CompoundExcelProperty("r2l")] public SchoolNs.CurrencyPacket reward2Low;
        [CompoundExcelProperty("r3")] public SchoolNs.CurrencyPacket reward;
        [CompoundExcelProperty("r3l")] public SchoolNs.CurrencyPacket rewardLow;

        public SchoolNs.CurrencyPacketFloat scoreFactors;

        [CompoundExcelProperty("课程数")] public CourseNs.CourseCategoryPoint CourseCategoryPoint;

        /// <summary>
        /// Only the localized name crosses the spreadsheet, under the key name; in Read, a value
        /// that is not a string sets the name to null.
        /// </summary>
        void I_CustomExcelObject.Write(IDictionary<string, object> dict)
        {
            dict["name"] = nameI18n.Value;
        }

        void I_CustomExcelObject.Read(IDictionary<string, object> dict)
        {
            nameI18n.Value = dict["name"] as string;
        }

        /// <summary>
        /// Copies only the localized name from the other item.
        /// </summary>
        void I_CustomExcelObject.CopyFrom(object source)
        {
            var temp = source as TargetMajorItem;
            nameI18n.Value = temp.nameI18n.Value;
        }

        /// <summary>
        /// 考虑当前游戏模式难度
        /// </summary>
        public CharacterNs.SecondProperty Finalrequirement

        {
            // Without a GameModeModule the unscaled requirement comes back as it is; otherwise it
            // is multiplied by exam difficulty and loop week and rounded up.
            get
            {
                if (Module<GameModeModule>.Instance == null)
                {
                    return requirement;
                }

                var result = requirement * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamDifficulty *
                             Module<ExamNs.GameLoopSpeedModule>.Instance.LoopWeek;
                result.Ceil();
                return result;
            }
        }

        /// <summary>
        /// Finalrequirement as a struct: scaled by exam difficulty and loop week, rounded up.
        /// </summary>
        public CharacterNs.SecondPropertyStruct FinalrequirementStruct => GetFinalrequirementStruct(true);

        /// <summary>
        /// 绝对难度
        /// </summary>
        public CharacterNs.SecondPropertyStruct FinalrequirementStructNoLoopWeek => GetFinalrequirementStruct(false);

        /// <summary>
        /// Shared by the two struct properties; the loop-week factor is applied only when
        /// byLoopWeek is true, and the scaled struct is rounded up.
        /// </summary>
        private CharacterNs.SecondPropertyStruct GetFinalrequirementStruct(bool byLoopWeek)
        {
            if (Module<GameModeModule>.Instance == null)
            {
                return new CharacterNs.SecondPropertyStruct(requirement);
            }

            // Without the loop-week factor this is the difficulty-only requirement.
            var scale = Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamDifficulty;
            if (byLoopWeek)
            {
                scale *= Module<ExamNs.GameLoopSpeedModule>.Instance.LoopWeek;
            }
            var result = new CharacterNs.SecondPropertyStruct(requirement, scale);
            result.Ceil();
            return result;
        }

        /// <summary>
        /// id packs two values: id 305 has category 5 and difficulty 3.
        /// </summary>
        public int category => id % 100;

        public int difficulty => id / 100;

        public string GetName()
        {
            return nameI18n.GetText();
        }

        /// <summary>
        /// Levels 1 to 3 map to reward1, reward2 and reward; any other level gives an empty packet.
        /// When calcFactor is true, GameModeModule is read without the null fallback the
        /// requirement getters have, so it must be loaded.
        /// </summary>
        public CurrencyPacket GetPassReward(int level, bool calcFactor = true)
        {
            var targetReward = level switch
            {
                1 => reward1,
                2 => reward2,
                3 => reward,
                _ => new SchoolNs.CurrencyPacket()
            };

            return calcFactor
                ? targetReward * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor
                : targetReward;
        }
    }

    [Serializable]
    public struct TargetMajorSelector
    {
        public int id;

        /// <summary>
        /// Resolved on every read; null when the module is not loaded or the id is unknown.
        /// </summary>
        public TargetMajorItem major
        {
            get
            {
                if (Module<TargetMajorModule>.Instance == null)
                {
                    return null;
                }

                if (!Module<TargetMajorModule>.Instance.TryGetTargetMajor(id, out var result))
                {
                    return null;
                }

                return result;
            }
        }
    }

    public class TargetMajorModule : Module<TargetMajorModule>
    {
        private TargetMajorConfig targetMajorConfig;
        /// <summary>
        /// Cleared and refilled from the config on each load.
        /// </summary>
        public Dictionary<int, TargetMajorItem> targetMajorItemDict = new();
        private TargetMajorItem defaultTargetMajor;
        public TargetMajorItem DefaultTargetMajor => defaultTargetMajor;

        public TargetMajorConfig TargetMajorConfig => targetMajorConfig;

        protected override void OnLoad()
        {
            base.OnLoad();
            targetMajorConfig = GetConfig<TargetMajorConfig>();
            targetMajorItemDict.Clear();
            targetMajorConfig.GetAllTargetMajorItem(targetMajorItemDict);
            // The default is the first value the dictionary yields, or null when the config
            // supplies no majors.
            defaultTargetMajor = targetMajorItemDict.Values.FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the id is not loaded.
        /// </summary>
        public TargetMajorItem GetTargetMajor(int id)
        {
            if (!targetMajorItemDict.TryGetValue(id, out var i))
            {
                return null;
            }

            return i;
        }

        public bool TryGetTargetMajor(int id, out TargetMajorItem targetMajorItem)
        {
            return targetMajorItemDict.TryGetValue(id, out targetMajorItem);
        }

        /// <summary>
        /// Falls back to the default for unknown ids; that default is null when no majors are
        /// loaded.
        /// </summary>
        public TargetMajorItem GetTargetMajorOrDefault(int id)
        {
            if (targetMajorItemDict.TryGetValue(id, out var i))
            {
                return i;
            }

            return defaultTargetMajor;
        }

        /// <summary>
        /// Collects the majors whose id / 100 equals majorDifficulty into a pooled list, which goes
        /// back to the pool when the scope ends, and picks one of them.
        /// </summary>
        public TargetMajorItem GetRandomMajor(int majorDifficulty)
        {
            using var temp = CollectionPool.GetCollectionScope<List<TargetMajorItem>>(out var pool);
            foreach (var valuePair in targetMajorItemDict)
            {
                if (valuePair.Value.difficulty == majorDifficulty)
                {
                    pool.Add(valuePair.Value);
                }
            }

            return pool.Random();
        }
    }
}
