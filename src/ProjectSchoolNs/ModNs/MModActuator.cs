/*
 * Runs a mod and presents it as a game content source. The icon falls back to the configured
 * default when the mod has none. The display name is localized with the current mod language type
 * from the ModManager's localization context. The log methods prefix each message with that name
 * in brackets.
 */
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public sealed class MModActuator : ModActuator, I_GameContentSources
    {
        public MModActuator(IMod mod, IModRunnerContext runnerContext) : base(mod, runnerContext)
        {
        }

        public Sprite GetIcon => Mod.Icon ?? Singleton<ModManager>.Instance.Config.DefaultModIcon;
        public string GetTypeName => Framework.I18nMgr.GetText("MOD");
        public string GetName => Mod.Metadata.GetName(Singleton<ModManager>.Instance.GameContext.LocalizationContext.LanguageType);
        public Color GetBoardColor => ColorPlatteUtil.GlobalTable.ModUIBlockColor;

        public override void Log(string message)
        {
            // GetName is evaluated on every call, so a mod named "Foo" logging "x" gives "[Foo]x"
            // in whatever language is current.
            Debug.Log($"[{GetName}]{message}");
        }
        public override void LogWarning(string message)
        {
            Debug.LogWarning($"[{GetName}]{message}");
        }
        public override void LogError(string message)
        {
            Debug.LogError($"[{GetName}]{message}");
        }
    }
}
