using System;

namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// Texts built by a factory, built again when the language changes.
    /// </summary>
    public interface II18nTextArray
    {
        string[] RawArray { get; }
    }

    /// <summary>
    /// Texts keyed by a value, built again when the language changes.
    /// </summary>
    public interface II18nTextDict<TKey>
    {
        string this[TKey key] { get; }
    }

    /// <summary>
    /// An II18nTextArray built on first read; Refresh drops the texts so the next read builds them
    /// in the current language.
    /// </summary>
    public class I18nTextArray : II18nTextArray
    {
        private readonly Func<string[]> factory;
        private string[] array;

        public I18nTextArray(Func<string[]> factory)
        {
            this.factory = factory;
        }

        public string[] RawArray => array ??= factory();

        public void Refresh()
        {
            array = null;
        }
    }

    public class I18nTextDict<TKey> : II18nTextDict<TKey>
    {
        private readonly Func<System.Collections.Generic.Dictionary<TKey, string>> factory;
        private System.Collections.Generic.Dictionary<TKey, string> dict;

        public I18nTextDict(Func<System.Collections.Generic.Dictionary<TKey, string>> factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// An empty text for a key the factory gave none.
        /// </summary>
        public string this[TKey key] => (dict ??= factory()).TryGetValue(key, out var text) ? text : string.Empty;

        public void Refresh()
        {
            dict = null;
        }
    }
}
