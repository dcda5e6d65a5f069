// Stand-in for the AhoCorasick library (namespace Ganss.Text): a multi-word search automaton (trie with failure links).
using System.Collections.Generic;

namespace Ganss.Text
{
    public struct WordMatch
    {
        public int Index;
        public string Word;
    }

    public class AhoCorasick
    {
        class Node
        {
            public readonly Dictionary<char, Node> next = new Dictionary<char, Node>();
            public Node fail;
            public readonly List<string> words = new List<string>();
        }

        readonly Node root = new Node();
        bool built;

        public AhoCorasick(params string[] words)
        {
            foreach (var w in words) Add(w);
        }

        public void Add(string word)
        {
            if (string.IsNullOrEmpty(word)) return;
            var n = root;
            foreach (var c in word)
            {
                if (!n.next.TryGetValue(c, out var m)) n.next[c] = m = new Node();
                n = m;
            }
            if (!n.words.Contains(word)) n.words.Add(word);
            built = false;
        }

        // Breadth-first: each node's failure link is the longest proper suffix that is also in the trie.
        void Build()
        {
            var queue = new Queue<Node>();
            root.fail = root;
            foreach (var child in root.next.Values)
            {
                child.fail = root;
                queue.Enqueue(child);
            }
            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                foreach (var pair in n.next)
                {
                    var f = n.fail;
                    while (f != root && !f.next.ContainsKey(pair.Key)) f = f.fail;
                    pair.Value.fail = f.next.TryGetValue(pair.Key, out var t) && t != pair.Value ? t : root;
                    queue.Enqueue(pair.Value);
                }
            }
            built = true;
        }

        // Every occurrence of every word, overlapping ones included, in order of where they end.
        public IEnumerable<WordMatch> Search(string text)
        {
            if (!built) Build();
            var n = root;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                while (n != root && !n.next.ContainsKey(c)) n = n.fail;
                if (n.next.TryGetValue(c, out var m)) n = m;
                for (var o = n; o != root; o = o.fail)
                {
                    foreach (var w in o.words) yield return new WordMatch { Index = i - w.Length + 1, Word = w };
                }
            }
        }
    }
}
