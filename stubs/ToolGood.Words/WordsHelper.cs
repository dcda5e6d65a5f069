// Stand-in for ToolGood.Words: WordsHelper.HasChinese (whether a text holds a Chinese character).
namespace ToolGood.Words
{
    public static class WordsHelper
    {
        // CJK Unified Ideographs, their Extension A, and the compatibility ideographs.
        public static bool HasChinese(string content)
        {
            if (string.IsNullOrEmpty(content)) return false;
            foreach (var c in content)
            {
                if (c >= '\u4E00' && c <= '\u9FFF' || c >= '\u3400' && c <= '\u4DBF' || c >= '\uF900' && c <= '\uFAFF') return true;
            }
            return false;
        }
    }
}
