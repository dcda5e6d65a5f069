/*
 * Keeps a lock-guarded stack of StringBuilders for reuse: TakeStringBuilder pops one or makes a
 * new one, and Recycle clears it and pushes it back. Scope wraps a taken builder so that a using
 * block or ToStringAndDispose hands it back. Contact takes a builder, appends, reads the text,
 * then recycles it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Pooled StringBuilders: taken empty, cleared and kept again when recycled (or when their
    /// scope is disposed).
    /// </summary>
    public static class StringUtility
    {
        private static readonly Stack<StringBuilder> builders = new Stack<StringBuilder>();

        public static StringBuilder TakeStringBuilder()
        {
            lock (builders)
            {
                // The pool grows only through Recycle and has no size limit; an empty pool yields
                // a fresh builder.
                return builders.Count > 0 ? builders.Pop() : new StringBuilder();
            }
        }

        public static void Recycle(StringBuilder sb)
        {
            if (sb == null)
            {
                return;
            }
            // Cleared before pushing, so every builder taken from the pool starts empty.
            sb.Clear();
            lock (builders)
            {
                builders.Push(sb);
            }
        }

        public static Scope NewStringBuilderScope()
        {
            return TakeStringBuilderScope();
        }

        public static Scope TakeStringBuilderScope()
        {
            return new Scope(TakeStringBuilder());
        }

        public static Scope TakeStringBuilderScope(out StringBuilder sb)
        {
            sb = TakeStringBuilder();
            return new Scope(sb);
        }

        /// <summary>
        /// The strings joined, through a pooled builder.
        /// </summary>
        public static string Contact(params string[] strings)
        {
            var sb = TakeStringBuilder();
            foreach (var s in strings)
            {
                sb.Append(s);
            }
            // Read before Recycle, since Recycle clears the builder.
            string result = sb.ToString();
            Recycle(sb);
            return result;
        }

        public struct Scope : IDisposable
        {
            public StringBuilder Sb { get; private set; }

            public Scope(StringBuilder sb)
            {
                Sb = sb;
            }

            /// <summary>
            /// Appends the text to the builder.
            /// </summary>
            public static Scope operator +(Scope scope, string text)
            {
                scope.Sb.Append(text);
                // Returns the scope holding the same builder, so scope += "a" keeps appending to
                // one buffer.
                return scope;
            }

            /// <summary>
            /// The text built, then the builder goes back to the pool.
            /// </summary>
            public string ToStringAndDispose()
            {
                // After disposal Sb is null, so this returns null.
                string result = Sb?.ToString();
                Dispose();
                return result;
            }

            public void Dispose()
            {
                if (Sb != null)
                {
                    Recycle(Sb);
                    // Nulled so a later Dispose on this value does not push the builder again.
                    Sb = null;
                }
            }
        }
    }
}
