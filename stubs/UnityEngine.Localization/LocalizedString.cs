// Stand-in for Unity's Localization package: UnityEngine.Localization.LocalizedString (a reference to a string table entry by its key).
namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        public string TableEntryReference;

        public LocalizedString(string key)
        {
            TableEntryReference = key;
        }

        public static explicit operator LocalizedString(string key) => new LocalizedString(key);

        // The entry's key, for the game's own text lookup.
        public static implicit operator string(LocalizedString localizedString) => localizedString?.TableEntryReference;
    }
}
