/*
 * Builds a tree of score nodes in which each node's total is its basic value plus its modify value
 * plus its children's totals, and each node caches that sum. Changing a modify value marks that
 * node dirty and carries the mark up through Parent. The next GetTotalScore from the root then
 * recomputes along dirty paths and returns cached sums everywhere else. Build and AddChild link
 * children to their parents; ScoreNodeBase holds the shared caching, and subclasses supply only
 * the basic value.
 */
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.SchoolScoreNs
{
    /// <summary>
    /// 分数条目
    /// </summary>
    public interface IScoreNode
    {
        string NameKey { get; }

        bool IsDirty { get; }

        int BasicValue { get; }

        int ModifyValue { get; set; }

        IReadOnlyList<IScoreNode> Children { get; }

        IScoreNode Parent { get; set; }
        /// <summary>
        /// Default interface method: follows Parent recursively and returns the first node that has
        /// no parent, which is this node when it has none.
        /// </summary>
        IScoreNode GetRoot()
        {
            if (Parent == null)
            {
                return this;
            }
            return Parent.GetRoot();
        }
        void AddChild(IScoreNode scoreNode);

        void SetDirty();

        int GetTotalScore();
    }

    public static class ScoreNodeEx
    {
        /// <summary>
        /// Returns null for a null node, and the node unchanged when childs is null or empty;
        /// otherwise it adds each child in order and returns the same node, so calls can nest.
        /// </summary>
        public static IScoreNode Build(this IScoreNode scoreNode, params IScoreNode[] childs)
        {
            if (scoreNode == null)
            {
                return null;
            }
            if (childs.IsNullOrEmpty())
            {
                return scoreNode;
            }
            for (int i = 0; i < childs.Length; i++)
            {
                scoreNode.AddChild(childs[i]);
            }
            return scoreNode;
        }
    }

    public abstract class ScoreNodeBase : IScoreNode
    {
        protected int basicValue = 0;
        protected int modifyValue = 0;
        protected int childTotalScore = 0;

        protected bool isDirty = false;

        public bool IsDirty => isDirty;

        public string NameKey { get; }
        public int BasicValue => basicValue;

        private int totalScore => basicValue + modifyValue + childTotalScore;
        public int ModifyValue
        {
            get => modifyValue; set
            {
                if (modifyValue == value)
                    return;
                modifyValue = value;
                SetDirty();
            }
        }
        IReadOnlyList<IScoreNode> IScoreNode.Children => children;

        protected List<IScoreNode> children = new List<IScoreNode>();

        public IScoreNode Parent { get; set; }

        protected ScoreNodeBase(string name)
        {
            NameKey = name;
        }

        public int GetTotalScore()
        {
            // A clean node returns its cached sum without visiting its children, so any change
            // below it must have dirtied it through SetDirty.
            if (isDirty == false)
            {
                return basicValue + modifyValue + childTotalScore;
            }
            // Example: a root has one child whose ModifyValue went from 0 to 5, so both are dirty;
            // here the root clears its flag, the child recomputes 0 + 5 + 0 = 5, and the root
            // returns 0 + 0 + 5 = 5.
            isDirty = false;
            basicValue = OnCalcBasicValue();
            childTotalScore = 0;
            for (int i = 0; i < children.Count; i++)
            {
                childTotalScore += children[i].GetTotalScore();
            }
            return basicValue + modifyValue + childTotalScore;
        }

        public void AddChild(IScoreNode scoreNode)
        {
            children.Add(scoreNode);
            scoreNode.Parent = this;
        }

        public void SetDirty()
        {
            // Stops at a node that is already marked, so a run of changes climbs only until it
            // meets a dirty ancestor.
            if (isDirty)
            {
                return;
            }
            isDirty = true;
            OnSetDirty();
            Parent?.SetDirty();
        }

        protected virtual void OnSetDirty()
        {
        }
        protected abstract int OnCalcBasicValue();
    }

    /// <summary>
    /// 通用分数条目
    /// </summary>
    public class CommonScoreNode : ScoreNodeBase
    {
        public CommonScoreNode(string name) : base(name)
        {
        }

        protected override int OnCalcBasicValue()
        {
            return 0;
        }
    }
}
