/*
 * Computes school influence from average satisfaction and maps it linearly onto InfluenceRange as
 * a 0–1 ratio, which is then turned into a LevelRank. When the rank changes, it swaps the rank's
 * talk block, adds the director event at very low, and raises OnInfluenceRankChanged. It refreshes
 * at start and on every update. After an archive load it sets the rank without any of those side
 * effects. Timed InfluenceAdded entries count down and expire; they feed only the separate "other"
 * breakdown. OnLoad must run first, because the config it reads is needed by every calculation.
 */
using ProjectSchoolNs;
using FrameworkNs;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs.ArchiveNs;
using static FrameworkNs.Framework;
using ProjectSchoolNs.WorldNs;
using Sirenix.Utilities;
using ProjectSchoolNs.CharacterNs;
using System;

namespace ProjectSchoolNs.InfluenceNs
{
    public class InfluenceModule : Module<InfluenceModule>, IUpdatable, IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// A timed influence entry. remaing counts down by each update's dt, and point is recorded
        /// as an addition term with its display name and reason.
        /// </summary>
        public class InfluenceAdded
        {
            public string reason;
            [PostI18nText]
            public string DisplayName;

            public int point;

            public float remaing;

            public InfluenceAdded(string reason, string displayName, int point, float remaing)
            {
                this.reason = reason;
                this.DisplayName = displayName;
                this.point = point;
                this.remaing = remaing;
            }
        }

        /// <summary>
        /// These fields default to 2 and are overwritten from the config in OnLoad.
        /// </summary>
        public float studntRato = 2;
        public float teacherRato = 2;
        public float facilityRato = 2;
        public float calssHoldRato = 2;
        public float schoolLevelRato = 2;


        public float InfluenceExpectRatio => influenceExpectRatio;
        private float influenceExpectRatio;

        private LevelRank influenceRank;
        public LevelRank InfluenceRank => influenceRank;

        /// <summary>
        /// influence is recomputed on every refresh and drives the rank. influenceWithHistory is
        /// only rebuilt by CalculateModifyer for the breakdown it returns.
        /// </summary>
        ValueModifier influence = new ValueModifier(false); //影响力数值计算
        ValueModifier influenceWithHistory = new ValueModifier(true);//影响力数值计算

        public List<InfluenceAdded> InfluenceAddedList = new List<InfluenceAdded>();

        public Action OnInfluenceRankChanged;

        InfluenceConfig config;

        public Vector2 CurrentLevelInfluenceNeeded()
        {
            return config.InfluenceRange;
        }

        public ValueModifier Influence => influence;

        public InfluenceConfig Config => config;
        protected override void OnLoad()
        {
            base.OnLoad();
            // The config is needed by CurrentLevelInfluenceNeeded, so it must be loaded before the
            // refresh in OnStart.
            config = Framework.ConfigMgr.GetConfig<InfluenceConfig>();
            studntRato = config.studntRato;
            teacherRato = config.teacherRato;
            facilityRato = config.facilityRato;
            calssHoldRato = config.calssHoldRato;
            schoolLevelRato = config.schoolLevelRato;
        }

        protected override void OnStart()
        {
            base.OnStart();
            RefreshInfluence();
        }
        public void OnUpdate(float dt)
        {
            RefreshInfluence();

            // After a removal, i is decremented so that the entry moved into slot i is still
            // checked on the next pass.
            for (int i = 0; i < InfluenceAddedList.Count; i++)
            {
                InfluenceAddedList[i].remaing -= dt;

                if (InfluenceAddedList[i].remaing <= 0)
                {
                    InfluenceAddedList.Remove(InfluenceAddedList[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// Resets the modifier and then seeds it from satisfaction, which is its only source.
        /// </summary>
        public void CalculateInfluence(ValueModifier influence)
        {
            influence.Reset();
            CalculateSatisfactionInfluence(influence);
        }

        void CalculateSatisfactionInfluence(ValueModifier valueModifier)
        {
            // Seeds the modifier with the average satisfaction. The label is attached only when
            // Init returns a non-null result.
            valueModifier.Init(Module<CharacterModule>.Instance.SatisfactionSubModule.Ave, -1)
                ?.AddHistory(I18nMgr.GetText("满意度"),"");
        }

        /// <summary>
        /// With checkChanged set, SetInfluence runs only when the rank actually moves. With it
        /// cleared, the rank is stored with no talk, event or callback changes.
        /// </summary>
        public void RefreshInfluence(bool checkChanged = true)
        {
            CalculateInfluence(influence);
            CalculateInfluenceExpectRatio(influence);

            var lastInfluenceRank = influenceRank;
            var currentInfluenceRank = GameMathTools.GetLevelRank(InfluenceExpectRatio);

            if (checkChanged)
            {
                if (lastInfluenceRank != currentInfluenceRank)
                {
                    SetInfluence(currentInfluenceRank);
                }
            }
            else
            {
                influenceRank = currentInfluenceRank;
            }
        }

        /// <summary>
        /// Removes whatever is registered under "InfluenceTalk" and "InfluenceDirectorEvent" before
        /// adding the new rank's talk block. The director event is added only at the very-low rank.
        /// </summary>
        void SetInfluence(LevelRank levelRank)
        {
            this.influenceRank = levelRank;
            Module<TalkModule>.Instance.RemoveTalkBlockFuncation("InfluenceTalk");
            Module<EventDirectorModule>.Instance.RemoveEventByDebugName("InfluenceDirectorEvent");

            switch (influenceRank)
            {
                case LevelRank.verylow:
                    Module<TalkModule>.Instance.AddTalkBlockFuncation(config.talkByInfluenceVeryBad);
                    Module<EventDirectorModule>.Instance.AddEvent(config.directorEventBad);
                    break;
                case LevelRank.low:
                    Module<TalkModule>.Instance.AddTalkBlockFuncation(config.talkByInfluenceBad);
                    break;
                case LevelRank.middle:
                    Module<TalkModule>.Instance.AddTalkBlockFuncation(config.talkByInfluenceNormal);
                    break;
                case LevelRank.high:
                    Module<TalkModule>.Instance.AddTalkBlockFuncation(config.talkByInfluenceGood);
                    break;
                case LevelRank.veryhigh:
                    Module<TalkModule>.Instance.AddTalkBlockFuncation(config.talkByInfluenceVeryGood);
                    break;
            }
            OnInfluenceRankChanged?.Invoke();
        }

        void CalculateInfluenceExpectRatio(ValueModifier valueModifier)
        {
            var influenceall = CurrentLevelInfluenceNeeded();
            var deltaValue = valueModifier.abilitySurplus;
            // With the range (-100, 100) and abilitySurplus 20, the ratio is (20+100)/200 = 0.6. A
            // value of -150 clamps to 0. The range ends must differ.
            influenceExpectRatio = Mathf.Clamp01((deltaValue - influenceall.x) / (influenceall.y - influenceall.x));
        }

        /// <summary>
        /// Returns the top of each rank's band in 20% steps. For (-100, 100) that is -60, -20, 20,
        /// 60 and 100 from very low to very high, and -1 for any other value.
        /// </summary>
        public float GetLimitValue(LevelRank rank)
        {
            var influenceall = CurrentLevelInfluenceNeeded();
            switch (rank)
            {
                case LevelRank.verylow:
                    return influenceall.x + (influenceall.y - influenceall.x) * 0.2f;
                case LevelRank.low:
                    return influenceall.x + (influenceall.y - influenceall.x) * 0.4f;
                case LevelRank.middle:
                    return influenceall.x + (influenceall.y - influenceall.x) * 0.6f;
                case LevelRank.high:
                    return influenceall.x + (influenceall.y - influenceall.x) * 0.8f;
                case LevelRank.veryhigh:
                    return influenceall.x + (influenceall.y - influenceall.x) * 1f;
            }
            return -1;
        }


        void CalculateInfluenceAdded(ValueModifier modifyer)
        {
            for (int i = 0; i < InfluenceAddedList.Count; i++)
            {
                modifyer.
                    AppendAdditionTerm(Mathf.CeilToInt(InfluenceAddedList[i].point))
                    ?.AddHistory(InfluenceAddedList[i].DisplayName + "\n", InfluenceAddedList[i].reason);
            }
        }

        /// <summary>
        /// Builds a new modifier that starts at 0 and sums the timed entries. The rank and
        /// smoothRank come from the ratio stored by the last refresh, not from this modifier.
        /// </summary>
        public ValueModifierOutPut CalculateOtherModifyer() 
        {
            ValueModifierOutPut valueModifierOutPut = new ValueModifierOutPut();
            ValueModifier calString = new ValueModifier(true);
            calString.Init(0, -1)?.AddHistory("其他", "");
            CalculateInfluenceAdded(calString);
            valueModifierOutPut.modifyer = calString;
            valueModifierOutPut.rank = GameMathTools.GetLevelRank(InfluenceExpectRatio);
            valueModifierOutPut.smoothRank = InfluenceExpectRatio;
            switch (valueModifierOutPut.rank)
            {
                case LevelRank.verylow:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）很低", "很低");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("很少");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("很少");
                    break;
                case LevelRank.low:
                    valueModifierOutPut.rankName =   I18nMgr.GetText("（影响力）低", "低");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("较少");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("较少");
                    break;
                case LevelRank.middle:
                    valueModifierOutPut.rankName =  I18nMgr.GetText("（影响力）中", "中");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("一般");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("一般");
                    break;
                case LevelRank.high:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）高", "高");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("较多");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("较多");
                    break;
                case LevelRank.veryhigh:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）很高", "很高");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("很多");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("很多");
                    break;
            }
            valueModifierOutPut.RankDescription = "";
            return valueModifierOutPut;
        }

        /// <summary>
        /// Rebuilds the shared influenceWithHistory, so the modifier it returns is the same object
        /// that the next call overwrites.
        /// </summary>
        public ValueModifierOutPut CalculateModifyer()
        {
            ValueModifierOutPut valueModifierOutPut = new ValueModifierOutPut();
            ValueModifier calString = influenceWithHistory;
            CalculateInfluence(calString);
            valueModifierOutPut.modifyer = calString;
            valueModifierOutPut.rank = GameMathTools.GetLevelRank(InfluenceExpectRatio);
            valueModifierOutPut.smoothRank = InfluenceExpectRatio;
            switch (valueModifierOutPut.rank)
            {
                case LevelRank.verylow:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）很低", "很低");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("很少");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("很少");
                    break;
                case LevelRank.low:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）低", "低");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("较少");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("较少");
                    break;
                case LevelRank.middle:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）中", "中");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("一般");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("一般");
                    break;
                case LevelRank.high:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）高", "高");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("较多");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("较多");
                    break;
                case LevelRank.veryhigh:
                    valueModifierOutPut.rankName = I18nMgr.GetText("（影响力）很高", "很高");
                    valueModifierOutPut.newStudentCount = I18nMgr.GetText("很多");
                    valueModifierOutPut.newTeacherCount = I18nMgr.GetText("很多");
                    break;
            }
            valueModifierOutPut.RankDescription = "";
            return valueModifierOutPut;
        }

        /// <summary>
        /// The rank is restored silently after load, so the talk blocks and director events are not
        /// changed.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            RefreshInfluence(false);
        }
    }
}
