/*
 * Detects or masks listed words in text using an Aho-Corasick matcher. The word list comes from a
 * binary text asset that is read once during manager initialization. If reading throws, the
 * manager stays uninitialized, and every query returns the input unchanged or false.
 * ReplaceDirtyWord and TryReplaceDirtyWord share the same masking loop and differ only in how they
 * hand back the result.
 */
using FrameworkNs;
using FrameworkNs.ManagerNs;
using Ganss.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 诸如脏字过滤器之类的内容管理器
    /// </summary>
    public class GreenGameManager : Singleton<GreenGameManager>, IManager
    {
        const string assetRoot = "GreenGame";
        AhoCorasick ac;
        /// <summary>
        /// Set only when InitDirtyWord finishes without throwing. A missing asset still counts as
        /// initialized and leaves an empty matcher that finds nothing.
        /// </summary>
        bool isInit;
        void Init()
        {
            try
            {
                InitDirtyWord();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                isInit = false;
                return;
            }
            isInit = true;
        }

        private void InitDirtyWord()
        {
            ac = new AhoCorasick();
            var textAsset = FrameworkNs.Framework.AssetMgr.LoadAsset<TextAsset>(Path.Combine(assetRoot, "DirtyWord"));
            if (textAsset == null)
                return;
            using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream, Encoding.UTF8))
                {
                    // The asset is read as a sequence of length-prefixed UTF-8 strings, the format
                    // ReadString expects. Reading stops when PeekChar reports the end of the
                    // stream.
                    while (binaryReader.PeekChar() != -1)
                    {
                        var word = binaryReader.ReadString();
                        ac.Add(word);
                    }
                }
            }
            // Reached only after every word has been read into the matcher; it is skipped when the
            // asset is null or reading throws.
            FrameworkNs.Framework.AssetMgr.UnloadAsset(textAsset);
        }

        public bool HasDirtyWord(string text)
        {
            if (!isInit) return false;
            if (ac == null)
                return false;
            if (string.IsNullOrEmpty(text))
                return false;
            var search = ac.Search(text);
            // A single match is enough to report the text as dirty.
            return search.Any();
        }

        public string ReplaceDirtyWord(string text, char replaceChar = '*')
        {
            if (!isInit) return text;
            if (ac == null)
                return text;
            if (string.IsNullOrEmpty(text))
                return text;
            var search = ac.Search(text);
            // The array is created only on the first match, so text with no matches is returned as
            // the same string without allocating. For example, "abcd" with a match "bc" at Index 1
            // sets chars[1] and chars[2], giving "a**d". Overlapping matches simply mask their
            // union.
            char[] chars = null;
            foreach (var item in search)
            {
                if (chars == null)
                    chars = text.ToCharArray();
                var len = item.Word.Length;
                for (int i = 0; i < len; i++)
                {
                    chars[i + item.Index] = replaceChar;
                }
            }
            if (chars != null)
            {
                return new string(chars);
            }
            return text;
        }

        /// <summary>
        /// Masks the same way as ReplaceDirtyWord, but replaces text only when something matched
        /// and returns whether it did.
        /// </summary>
        public bool TryReplaceDirtyWord(ref string text, char replaceChar = '*')
        {
            if (!isInit) return false;
            if (ac == null)
                return false;
            if (string.IsNullOrEmpty(text))
                return false;
            var search = ac.Search(text);
            char[] chars = null;
            foreach (var item in search)
            {
                if (chars == null)
                    chars = text.ToCharArray();
                var len = item.Word.Length;
                for (int i = 0; i < len; i++)
                {
                    chars[i + item.Index] = replaceChar;
                }
            }
            if (chars != null)
            {
                text = new string(chars);
                return true;
            }
            return false;
        }

        IEnumerator IManager.InitAsync()
        {
            // Init runs synchronously in the first step, and the coroutine then ends without
            // yielding a frame.
            Init();
            yield break;
        }
        void IManager.Dispose()
        {

        }
    }
}
