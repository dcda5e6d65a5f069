/*
 * GetNode finds or makes the node for a dotted name, so every call, even a read, builds any
 * missing path. Counts and lists are computed on demand by walking a node and everything under it.
 * Adding or removing points triggers NotifyChanged, which calls the listeners of the node and of
 * its ancestors. The holders handed out are the live nodes or groups, so their counts follow later
 * changes.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs.RedPointNs
{
    /// <summary>
    /// Red points in a tree of nodes named by dotted full names ("Build.Room.12"). A node counts
    /// its own red points and those of every node under it, so a change reaches the listeners of
    /// the node and of each node above it. Listening to a list of names gives a holder of all of
    /// them together.
    /// </summary>
    public class RedPointContainer
    {
        /// <summary>
        /// Both a tree node and the holder handed to callers; nothing is cached, and each count
        /// walks the subtree.
        /// </summary>
        private class Node : IRedPointHolder
        {
            /// <summary>
            /// Null only for the root, where NotifyChanged stops climbing.
            /// </summary>
            public readonly Node Parent;
            public readonly Dictionary<string, Node> Children = new Dictionary<string, Node>();
            public readonly List<IRedPoint> Points = new List<IRedPoint>();
            /// <summary>
            /// Each callback is kept with the holder it is called with: this node, or the group it
            /// was added through.
            /// </summary>
            public readonly List<(OnPointChanged callback, IRedPointHolder holder)> Listeners =
                new List<(OnPointChanged callback, IRedPointHolder holder)>();

            public Node(Node parent)
            {
                Parent = parent;
            }

            /// <summary>
            /// typeId 0 counts every type. E.g. this node holds types 1 and 2 and a child holds
            /// type 1: count(1) is 2, count(0) is 3.
            /// </summary>
            public int GetRedPointCount(int typeId = 0)
            {
                int count = 0;
                foreach (var point in Points)
                {
                    if (typeId == 0 || point.TypeId == typeId)
                    {
                        count++;
                    }
                }
                foreach (var child in Children.Values)
                {
                    count += child.GetRedPointCount(typeId);
                }
                return count;
            }

            public void GetRedPoints<T>(ICollection<T> collection, int typeId = 0) where T : IRedPoint
            {
                foreach (var point in Points)
                {
                    // Points that are not a T are skipped, even when typeId is 0.
                    if (point is T t && (typeId == 0 || point.TypeId == typeId))
                    {
                        collection.Add(t);
                    }
                }
                foreach (var child in Children.Values)
                {
                    child.GetRedPoints(collection, typeId);
                }
            }
        }

        private class GroupHolder : IRedPointHolder
        {
            public readonly List<Node> Nodes = new List<Node>();

            /// <summary>
            /// The sum over the listed nodes, each counted with its whole subtree.
            /// </summary>
            public int GetRedPointCount(int typeId = 0)
            {
                int count = 0;
                foreach (var node in Nodes)
                {
                    count += node.GetRedPointCount(typeId);
                }
                return count;
            }

            public void GetRedPoints<T>(ICollection<T> collection, int typeId = 0) where T : IRedPoint
            {
                foreach (var node in Nodes)
                {
                    node.GetRedPoints(collection, typeId);
                }
            }
        }

        private readonly Node root = new Node(null);

        private Node GetNode(string fullName)
        {
            var node = root;
            if (string.IsNullOrEmpty(fullName))
            {
                return node;
            }
            // Each segment names a child, made when missing; e.g. "Build.Room.12" goes root,
            // Build, Room, 12.
            foreach (var name in fullName.Split('.'))
            {
                if (!node.Children.TryGetValue(name, out var child))
                {
                    child = new Node(node);
                    node.Children.Add(name, child);
                }
                node = child;
            }
            return node;
        }

        private GroupHolder GetGroup(IEnumerable<string> fullNames)
        {
            var group = new GroupHolder();
            foreach (var fullName in fullNames)
            {
                group.Nodes.Add(GetNode(fullName));
            }
            return group;
        }

        /// <summary>
        /// Calls each listener of the node and the nodes above it once.
        /// </summary>
        private void NotifyChanged(Node node)
        {
            // Collected first so that a callback may add or remove listeners without changing a
            // list that is being walked, and so that a pair found on several levels runs once;
            // equal pairs have the same callback and the same holder.
            var toCall = new List<(OnPointChanged callback, IRedPointHolder holder)>();
            for (var n = node; n != null; n = n.Parent)
            {
                foreach (var listener in n.Listeners)
                {
                    if (!toCall.Contains(listener))
                    {
                        toCall.Add(listener);
                    }
                }
            }
            // The changed node's listeners run first, then each ancestor's, each in the order they
            // were added.
            foreach (var (callback, holder) in toCall)
            {
                callback?.Invoke(holder);
            }
        }

        public IRedPointHolder AddListener(string fullName, OnPointChanged onPointChanged)
        {
            var node = GetNode(fullName);
            // Adding the same callback twice here stores two equal pairs, but NotifyChanged runs
            // them once.
            node.Listeners.Add((onPointChanged, node));
            return node;
        }

        public void RemoveListener(string fullName, OnPointChanged onPointChanged)
        {
            // Drops every entry of this callback on that node, including ones added through a
            // group.
            GetNode(fullName).Listeners.RemoveAll(l => l.callback == onPointChanged);
        }

        public IRedPointHolder AddListener(IReadOnlyList<string> fullNames, OnPointChanged onPointChanged)
        {
            var group = GetGroup(fullNames);
            foreach (var node in group.Nodes)
            {
                // Every node gets the same pair with the group, so a change under several of the
                // names still calls the callback once, with the group's total.
                node.Listeners.Add((onPointChanged, group));
            }
            // Each call makes a new group; removal goes by callback per name, not by group.
            return group;
        }

        public void RemoveListener(IReadOnlyList<string> fullNames, OnPointChanged onPointChanged)
        {
            foreach (var fullName in fullNames)
            {
                RemoveListener(fullName, onPointChanged);
            }
        }

        public IRedPointHolder GetRedPointHolder(string fullName)
        {
            // The live node: its counts follow later changes.
            return GetNode(fullName);
        }

        public IRedPointHolder GetRedPointHolder(IList<string> fullNames)
        {
            return GetGroup(fullNames);
        }

        public void GetRedPoints<T>(string fullName, int typeId, ICollection<T> collection) where T : IRedPoint
        {
            GetNode(fullName).GetRedPoints(collection, typeId);
        }

        public int GetRedPointCount(string fullName, int typeId)
        {
            return GetNode(fullName).GetRedPointCount(typeId);
        }

        /// <summary>
        /// How many red points of type T the node and the nodes under it hold.
        /// </summary>
        public int GetRedPointCount<T>(string fullName) where T : IRedPoint
        {
            // Collects the matches into a new list only to count them.
            var points = new List<T>();
            GetNode(fullName).GetRedPoints(points);
            return points.Count;
        }

        public bool HasRedPoint(string fullName, int typeId)
        {
            return GetNode(fullName).GetRedPointCount(typeId) > 0;
        }

        public bool HasRedPoint<T>(string fullName, int typeId) where T : IRedPoint
        {
            var points = new List<T>();
            GetNode(fullName).GetRedPoints(points, typeId);
            return points.Count > 0;
        }

        /// <summary>
        /// Whether the node itself holds this red point.
        /// </summary>
        public bool HasRedPoint(string fullName, IRedPoint redPoint)
        {
            // Points of the nodes under it are not looked at.
            return GetNode(fullName).Points.Contains(redPoint);
        }

        public IRedPointHolder AddRedPoint(string fullName, IRedPoint redPoint)
        {
            var node = GetNode(fullName);
            // The same point may be added more than once, and each copy counts.
            node.Points.Add(redPoint);
            NotifyChanged(node);
            return node;
        }

        /// <summary>
        /// Adds count red points made by create.
        /// </summary>
        public IRedPointHolder AddRedPoint<T>(string fullName, int count, Func<T> create) where T : IRedPoint
        {
            var node = GetNode(fullName);
            // The node is still made, but nothing is added and no listener runs.
            if (count <= 0)
            {
                return node;
            }
            for (int i = 0; i < count; i++)
            {
                node.Points.Add(create());
            }
            // One notification for the whole batch.
            NotifyChanged(node);
            return node;
        }

        public bool RemoveRedPoint(string fullName, IRedPoint redPoint)
        {
            var node = GetNode(fullName);
            // Removes only the first equal entry; when nothing is found, no listener runs.
            if (!node.Points.Remove(redPoint))
            {
                return false;
            }
            NotifyChanged(node);
            return true;
        }

        /// <summary>
        /// Removes up to count red points of type T from the node itself, the last added first,
        /// handing each to recycle.
        /// </summary>
        public bool RemoveRedPoint<T>(string fullName, int count, Action<T> recycle) where T : IRedPoint
        {
            var node = GetNode(fullName);
            int removed = 0;
            // Walks from the end, so the newest go first and RemoveAt shifts only indices already
            // visited; e.g. points [a:T, b:U, c:T, d:T] with count 2 removes d, then c.
            for (int i = node.Points.Count - 1; i >= 0 && removed < count; i--)
            {
                if (node.Points[i] is T t)
                {
                    node.Points.RemoveAt(i);
                    recycle?.Invoke(t);
                    removed++;
                }
            }
            if (removed > 0)
            {
                NotifyChanged(node);
            }
            return removed > 0;
        }

        /// <summary>
        /// Removes the red points of type T from the node and the nodes under it.
        /// </summary>
        public bool ClearRedPoint<T>(string fullName, Action<T> recycle) where T : IRedPoint
        {
            // The cast holds because match lets only a T through.
            return Clear(fullName, p => p is T, p => recycle?.Invoke((T)p));
        }

        /// <summary>
        /// Removes every red point of the node and the nodes under it.
        /// </summary>
        public bool ClearAllRedPoint(string fullName)
        {
            return Clear(fullName, _ => true, null);
        }

        private bool Clear(string fullName, Predicate<IRedPoint> match, Action<IRedPoint> onRemoved)
        {
            var node = GetNode(fullName);
            // Nodes that lost points; each is notified after the whole subtree is cleared, so an
            // ancestor's listener runs once for each changed node below it.
            var changed = new List<Node>();
            Clear(node, match, onRemoved, changed);
            foreach (var n in changed)
            {
                NotifyChanged(n);
            }
            return changed.Count > 0;
        }

        private static void Clear(Node node, Predicate<IRedPoint> match, Action<IRedPoint> onRemoved, List<Node> changed)
        {
            bool any = false;
            // Backward, so RemoveAt does not shift points not yet checked.
            for (int i = node.Points.Count - 1; i >= 0; i--)
            {
                var point = node.Points[i];
                if (match(point))
                {
                    node.Points.RemoveAt(i);
                    onRemoved?.Invoke(point);
                    any = true;
                }
            }
            if (any)
            {
                changed.Add(node);
            }
            foreach (var child in node.Children.Values)
            {
                Clear(child, match, onRemoved, changed);
            }
        }
    }
}
