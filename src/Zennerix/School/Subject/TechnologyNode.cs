/*
 * Describes one technology as an xNode node. It holds research cost and difficulty, currency
 * costs, unlock content, effect functions, tier and DLC flags, with parent and child ports that
 * link it to other technology nodes. For regular technologies the effective research cost scales
 * with the game loop speed settings. GetParentNode collects the technology nodes wired into the
 * parent port.
 */
using System.Collections.Generic;
using XNode;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using System;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.GraphNs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.ExamNs;

namespace Zennerix.School.Subject
{
    [XNode.Node.NodeWidth(300)]
    public class TechnologyNode : Node, IGraphElement
    {
        [HideInNodeUI] public int LevelNeeded;

        /// <summary>
        /// The Empty-typed fields serve as the parent and child connection points, and
        /// GetParentNode reads the parent port's connections.
        /// </summary>
        [OnlyLable] public CharacterBehaviour.Empty parent;
        [OnlyLable] public CharacterBehaviour.Empty child;
        [HideInNodeUI] public Sprite icon;
        [HideInNodeUI][UniqueId] public long Id; //唯一标识

        [HideInNodeUI] public I18nText NameI18n;
        [HideInNodeUI][Multiline(5)]public I18nText CommentI18n;


        [HideInNodeUI] public float requireResearchPoints;
        [HideInNodeUI] public int RecommendedResearchPoints;
        [HideInNodeUI] public float researchDifficulty; //收到研究强度修正
        [HideInNodeUI] public Currency[] NeedCurrencies;

        [HideInNodeUI][SerializeReference] public UnlockDataContent unlockContent;

        /// <summary>
        /// Marked NonSerialized, so this list is not saved with the asset.
        /// </summary>
        [NonSerialized] public List<(I_GameContentSources, UnlockDataContent)> AttachContent;

        //科技效果汇总, 额外的函数使用和科技相关的逻辑
        [HideInNodeUI] public TechnologyFunction[] functions;

        public bool UseDynamicFurnitrueGroup;

        public int techLevel; //阶级
        [HideInNodeUI] public bool isEndless; //无尽科技
        [HideInNodeUI] public bool dlcBlock; //是否dlc锁
        [HideInNodeUI] public long dlcID; //DLC的id


        [HideInNodeUI]
        public float requireResearchPointsWithGameLoopSpeed
        {
            get
            {
                // A negative LevelNeeded marks a technology whose cost ignores the loop speed.
                // Example: 100 required points with LoopWeek 2 and a multiplier of 1.5 give 300,
                // while the same node with LevelNeeded -1 stays at 100.
                if (LevelNeeded >= 0)
                { //只有常规科技才会被节奏系数影响
                    return requireResearchPoints * Module<GameLoopSpeedModule>.Instance.LoopWeek *
                           Module<GameLoopSpeedModule>.Instance.Config.ResearchReguireMul.GetConfig();
                }
                else
                {
                    return requireResearchPoints;
                }
            }
        }
        
        [PostI18nText]
        public string GetName()
        {
            return NameI18n.GetText();
        }

        [PostI18nText]
        public string GetComment()
        {
            return CommentI18n.GetText();
        }


        public void GetParentNode(List<TechnologyNode> technologyNodes)
        {
            // Appends to the caller's list without clearing it, and skips connected nodes that are
            // not TechnologyNode instances.
            var parents = GetInputPort("parent").GetConnections();
            foreach (var parent in parents)
            {
                if (parent.node is TechnologyNode temp)
                {
                    technologyNodes.Add(temp);
                }
            }
        }

        /// <summary>
        /// An explicit interface member, so callers that use IGraphElement get this node itself.
        /// </summary>
        Node IGraphElement.Node => this;
    }
}
