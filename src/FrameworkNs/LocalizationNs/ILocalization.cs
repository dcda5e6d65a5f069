namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// The texts of one language, by key.
    /// </summary>
    public interface ILocalization
    {
        /// <summary>
        /// Sets value and answers true when the key has a text; leaves value as it was otherwise.
        /// </summary>
        bool TryGetText(string key, ref string value);
    }
}
