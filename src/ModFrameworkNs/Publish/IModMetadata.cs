/*
 * Exposes a mod's id, version, author, website, and per-language name and description;
 * LocalModMetadata implements it from metadata.json.
 */
namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组的公开信息
    /// </summary>
    public interface IModMetadata
    {
        ulong UID { get; }

        string Version { get; }

        string Author { get; }

        string Website { get; }

        string GetName(ModLanguageType language);

        string GetDescription(ModLanguageType language);
    }
}
