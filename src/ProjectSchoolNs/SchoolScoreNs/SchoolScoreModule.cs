/*
 * Keeps the school's score as a tree of two nodes, a total node with a single challenge child, and
 * indexes both by name and by node type when the module is created. Score changes reach the tree
 * only through ModifyScore on the challenge key. OnUpdate then recomputes the total and raises
 * OnScoreChanged when the tree is dirty or the cached total differs from the last one announced.
 * Saves store each named node's modify value. Loads either seed the challenge node from the game
 * mode's starting score or restore the saved values by name.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.SchoolScoreNs
{
    [After(typeof(TimeModule))]
    public class SchoolScoreModule : Module<SchoolScoreModule>, IUpdatable, IArchiveableModule
    {
        private IScoreNode sn_root;
        public event Action OnScoreChanged;

        /// <summary>
        /// Maps names to nodes; a later node with the same name replaces the earlier entry, and
        /// nodes with no name are left out.
        /// </summary>
        private readonly Dictionary<string, IScoreNode> dict = new Dictionary<string, IScoreNode>();
        private readonly Dictionary<Type, List<IScoreNode>> typeDict = new Dictionary<Type, List<IScoreNode>>();

        public int ScoreCache = 0;
        /// <summary>
        /// The total last passed to OnScoreChanged listeners, compared with ScoreCache each frame.
        /// </summary>
        private int notifiedScore = 0;
        protected override void OnCreate()
        {
            base.OnCreate();
            sn_root = ScoreNodeEx.Build(new CommonScoreNode("总分"),
                new CommonScoreNode("挑战"));
            Register(sn_root);
        }
        /// <summary>
        /// Walks the tree depth-first from the given node and adds every node to typeDict under its
        /// runtime type.
        /// </summary>
        private void Register(IScoreNode scoreNode)
        {
            if (!string.IsNullOrEmpty(scoreNode.NameKey))
            {
                dict[scoreNode.NameKey] = scoreNode;
            }
            var type = scoreNode.GetType();
            {
                if (!typeDict.TryGetValue(type, out var nodeList))
                {
                    nodeList = new List<IScoreNode>();
                    typeDict[type] = nodeList;
                }
                nodeList.Add(scoreNode);
            }
            foreach (var item in scoreNode.Children)
            {
                Register(item);
            }
        }

        /// <summary>
        /// 修改分数
        /// </summary>
        public void ModifyScore(string key, int value)
        {
            // A change of zero is ignored, and only the challenge key passes the check below;
            // every other key, null included, returns without effect.
            if (value == 0)
            {
                return;
            }
            
            var type = "挑战";
            if (key != type)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(key))
            {
                key = "其他";
            }
            if (!dict.TryGetValue(key, out var node))
            {
                return;
            }
            // The ModifyValue setter marks the node and its ancestors dirty, and OnUpdate picks
            // that up on the next frame.
            node.ModifyValue += value;
            LogNs.Log.Logger.Log("分数修改：" + key + value);
        }

        /// <summary>
        /// 获得总学分
        /// </summary>
        public int GetTotalScore()
        {
            ScoreCache = sn_root.GetTotalScore();
            return ScoreCache;
        }
        /// <summary>
        /// Recomputes at most once per frame, and only after something changed; a change whose
        /// total another caller of GetTotalScore already read still counts.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (sn_root.IsDirty || ScoreCache != notifiedScore)
            {
                notifiedScore = GetTotalScore();
                NotifyScoreChanged();
            }
        }

        private void NotifyScoreChanged()
        {
            OnScoreChanged?.Invoke();
        }

        [Serializable]
        [ArchiveDataIdentity("School.Score")]
        public class SchoolScoreModuleArchiveData : ArchiveData
        {
            public List<ScoreItem> ScoreItems = new List<ScoreItem>();
        }
        [Serializable]
        public struct ScoreItem
        {
            public string Name;
            public int ModifyValue;
        }
        public void OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                // A new save seeds the challenge node with the game mode's starting score; a
                // starting score of 0 leaves it untouched.
                ModifyScore("挑战", GameModeModule.Instance.CurGameModeConfig.InitSchoolScore);
                return;
            }
            var data = archiveContext.GetData<SchoolScoreModuleArchiveData>();
            foreach (var item in data.ScoreItems)
            {
                if (dict.TryGetValue(item.Name, out var node))
                {
                    // Names that no longer exist in the tree are skipped, and assigning through
                    // the setter marks changed nodes dirty.
                    node.ModifyValue = item.ModifyValue;
                }
            }
        }

        public void OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<SchoolScoreModuleArchiveData>();
            foreach (var (_, node) in dict)
            {
                if (!string.IsNullOrEmpty(node.NameKey))
                {
                    data.ScoreItems.Add(new ScoreItem 
                    { 
                        Name = node.NameKey,
                        ModifyValue = node.ModifyValue,
                    });
                }
            }
        }
    }
}
