/*
 * Defines an investable force whose display data depends on how far it has been invested. The
 * invested level is read from InvestmentModule's InvestmentList by Id, and that level indexes the
 * serialized investmentLevel list, so entry 0 serves both an uninvested product and level 0. The
 * name, description, icon and background overrides use the current entry when the Id is in
 * InvestmentList, else entry 0, else the base-class data. CheckCanInvestment gates the next
 * upgrade on top level, school level and money, and leaves a localized refusal message in reason.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.OtherForcesNs
{
    [CreateAssetMenu(fileName = "InvestmentProduct", menuName = "DataTable/GamePlay/OtherForces" + "/OtherForces_InvestmentProduct")]
    public class InvestmentProduct : OtherForces
    {
        /// <summary>
        /// A missing module and an Id not in InvestmentList both read as level 0.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                if(Module<InvestmentModule>.Instance == null)
                {
                    return 0;
                }
                if(Module<InvestmentModule>.Instance.InvestmentList.TryGetValue(Id, out var level))
                {
                    return level;
                }
                return 0;
            }
        }
        public InvestmentLevel currentLevelConfig
        {
            get
            {
                if(investmentLevel != null)
                {
                    // Indexes by level directly, so level N needs at least N+1 entries.
                    return investmentLevel[CurrentLevel];
                }
                return default(InvestmentLevel);
            }
        }
        public InvestmentLevel NextLevelConfig
        {
            get
            {
                // Checked first so a top-level product never reads past the end of the list; with
                // 3 entries at level 2, isTopLevel is true and default is returned.
                if(isTopLevel)
                {
                    return default(InvestmentLevel);
                }
                if(investmentLevel != null)
                {
                    return investmentLevel[CurrentLevel + 1];
                }
                return default(InvestmentLevel);
            }
        }
        public bool isTopLevel
        {
            get
            {
                if(investmentLevel != null)
                {
                    // With 3 entries, levels 0 and 1 can still upgrade and level 2 is top; a null
                    // list counts as top, so nothing can be invested.
                    return CurrentLevel >= investmentLevel.Count - 1;
                }
                else
                {
                    return true;
                }
            }
        }
        public InvestmentProduct()
        {
            
        }

        public override string GetforceName
        {
            get
            {
                // Whether the Id is present, not the level value, picks the branch; an uninvested
                // product shows the first level's name instead of ForceNameI18n whenever any level
                // entry exists.
                if(Module<InvestmentModule>.Instance.InvestmentList.ContainsKey(Id))
                {
                    return currentLevelConfig.InvestmentLevelName;
                }
                else if(investmentLevel.Count > 0)
                {
                    return investmentLevel[0].InvestmentLevelName;
                }
                else
                {
                    return this.ForceNameI18n.GetText();

                }
            }
        }
        public override string GetDescription
        {
            get
            {
                if(Module<InvestmentModule>.Instance.InvestmentList.ContainsKey(Id))
                {
                    return currentLevelConfig.InvestmentDescription;
                }
                else if(investmentLevel.Count > 0)
                {
                    return investmentLevel[0].InvestmentDescription;
                }
                else
                {
                    return this.DescriptionI18n.GetText();
                }
            }
        }
        public override Sprite GetforceIcon
        {
            get
            {
                // Without InvestmentModule the first entry is used directly, so this path expects
                // a non-empty list.
                if(Module<InvestmentModule>.Instance == null)
                {
                    return investmentLevel[0].InvestmentLevelIcon;
                }
                if(Module<InvestmentModule>.Instance.InvestmentList.ContainsKey(Id))
                {
                    // Reads the level straight from InvestmentList, which is the same value
                    // CurrentLevel returns.
                    return investmentLevel[Module<InvestmentModule>.Instance.InvestmentList[Id]].InvestmentLevelIcon;
                }
                else if(investmentLevel.Count > 0)
                {
                    return investmentLevel[0].InvestmentLevelIcon;
                }
                else
                {
                    return this.ForceIcon;
                }
            }
        }
        public override Sprite GetforceBG
        {
            get
            {
                if(Module<InvestmentModule>.Instance.InvestmentList.ContainsKey(Id))
                {
                    return investmentLevel[Module<InvestmentModule>.Instance.InvestmentList[Id]].InvestmentLeveBG;
                }
                else if(investmentLevel.Count > 0)
                {
                    return investmentLevel[0].InvestmentLeveBG;
                }
                else
                {
                    return this.ForceIcon;
                }
            }
        }
        public override string InspectorUIName => "InvestmentProductInspector";

        /// <summary>
        /// Per-level configuration where the list index is the investment level.
        /// </summary>
        public List<InvestmentLevel> investmentLevel;
        /// <summary>
        /// Holds the message for the most recent refusal from CheckCanInvestment.
        /// </summary>
        public string reason;
        public bool CheckCanInvestment()
        {
            // Checks run in order and stop at the first failure, so reason describes only that
            // one.
            if(isTopLevel)
            {
                return false;
            }
            // With LvLimit 5 and schoolLv 4, the check refuses with the unlock text formatted with
            // 5.
            if(Module<SchoolModule>.Instance.schoolLv < NextLevelConfig.LvLimit)
            {
                reason = I18nMgr.GetFormartText("解锁等级", "等级{0}解锁", NextLevelConfig.LvLimit);
                return false;
            }
            // Money must exceed the cost: with a cost of 100, 100 money is refused and 101 passes.
            if(Module<SchoolModule>.Instance.money <= NextLevelConfig.InvestmentCost)
            {
                reason = I18nMgr.GetText("资金不足");
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// One upgrade step; the name and description are resolved from I18nText each time they are
    /// read.
    /// </summary>
    [Serializable]
    [I18nText]
    public struct InvestmentLevel
    {
        public int InvestmentCost;
        public int LvLimit;
        public int BuildTime;
        public string InvestmentLevelName
        {
            get
            {
                return InvestmentLevelNameI18.GetText();
            }
        }
        public string InvestmentDescription
        { 
            get
            {
                return InvestmentDescriptionI18.GetText();
            }
        }

        public I18nText InvestmentLevelNameI18;
        public I18nText InvestmentDescriptionI18;


        public Sprite InvestmentLevelIcon;
        public Sprite InvestmentLeveBG;
    }
}
