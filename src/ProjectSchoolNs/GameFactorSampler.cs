/*
 * A serializable factor that reshapes a difficulty through an AnimationCurve. difficulty reads the
 * game-start preset field chosen by type, and TargetValue evaluates valueBydiff at that
 * difficulty. When no GameModeModule exists, difficulty comes from the debug slider instead.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct GameFactorSampler
    {
        public enum DiffType
        {
            PersonnelRequirementDifficulty, //角色人才需要等级
            ExamDifficulty, //考试难度
            SellingLossFactor,//卖的折损
            SalesValueFactor, //卖的加成
            DisasterIntensity, //灾害强度
            CompetitionIntensity //竞争
        }
        public DiffType type;
        public AnimationCurve valueBydiff;

        /// <summary>
        /// This slider is read only when no GameModeModule exists; Range limits it to 0–1 in the
        /// inspector.
        /// </summary>
        [Range(0, 1)]
        public float debugVlue;

        public float difficulty
        {
            get
            {
                // Without a GameModeModule the result is the curve at debugVlue, or 0 when no
                // curve is assigned.
                float diff = 0;

                if (Module<GameModeModule>.Instance == null)
                {
                    if (valueBydiff != null)
                    {
                        diff = valueBydiff.Evaluate(debugVlue);
                    }
                    
                    return diff;
                }
                //先处理特殊调节器
                switch (type)
                {
                    // An enum value not listed below leaves diff at 0.
                    case DiffType.PersonnelRequirementDifficulty:
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.PersonnelRequirementDifficulty;
                        break;
                    case DiffType.ExamDifficulty:
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamDifficulty;
                        break;
                    case DiffType.SellingLossFactor:
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.SellingLossFactor;
                        break;
                    case DiffType.SalesValueFactor:
                        // SalesValueFactor reads the preset's BuyValueFactor field.
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor;
                        break;
                    case DiffType.DisasterIntensity:
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity;
                        break;
                    case DiffType.CompetitionIntensity:
                        diff = Module<GameModeModule>.Instance.GameStartParameter.Preset.CompetitionIntensity;
                        break;
                }
                return diff;
            }
        }

        //最终系数
        public float TargetValue => valueBydiff.Evaluate(difficulty);
    }
}
