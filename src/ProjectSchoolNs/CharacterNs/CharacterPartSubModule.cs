/*
 * Static lookups from a long id to character appearance data. Parts and part groups are searched
 * first in the shared CharacterPartConfigV2 and then in the mod dictionaries of
 * CharacterPartModAssetUser. Heads, eyes, brows, mouths and noses come only from the config. Each
 * method clears its out value first and returns true only for a non-null hit. Because the config
 * is read through partConfig on every call, a null config simply makes the config step miss.
 */
using FrameworkNs;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色外观部件的查询：先查部件配置表，再查模组加入的部件
    /// </summary>
    public class CharacterPartSubModule : CharacterSubModule
    {
        /// <summary>
        /// 部件配置表
        /// </summary>
        public static CharacterPartConfigV2 partConfig => CharacterPartConfigV2.characterPartConfigV2;

        public static bool GetPart(long id, out CharacterPart part)
        {
            part = null;
            // A config entry that exists but holds null does not count; the search then falls
            // through to the mod dictionary.
            if (partConfig?.partGUIDDic != null && partConfig.partGUIDDic.TryGetValue(id, out part) && part != null)
            {
                return true;
            }

            // Mod-added parts are reached only when the config misses, so a config id shadows a
            // mod part with the same id.
            return Singleton<CharacterPartModAssetUser>.Instance.CharacterPartDict.TryGetValue(id, out part) && part != null;
        }

        public static bool GetPartGroup(long id, out CharacterPartGroup group)
        {
            group = null;
            if (partConfig?.CharacterPartGroupDic != null && partConfig.CharacterPartGroupDic.TryGetValue(id, out group) && group != null)
            {
                return true;
            }

            // Same order as GetPart: the config wins, and mod groups are used only on a miss.
            return Singleton<CharacterPartModAssetUser>.Instance.CharacterPartGroupDict.TryGetValue(id, out group) && group != null;
        }

        public static bool GetHead(long id, out CharacterHeadPart head)
        {
            head = null;
            // There is no mod fallback here; a missing config or dictionary simply gives false.
            // The same holds for eyes, brows, mouths and noses below.
            return partConfig?.CharacterHeadPartDic != null && partConfig.CharacterHeadPartDic.TryGetValue(id, out head) && head != null;
        }

        public static bool GetEye(long id, out CharacterEyeConfig eye)
        {
            eye = null;
            return partConfig?.CharacterEyeConfigDic != null && partConfig.CharacterEyeConfigDic.TryGetValue(id, out eye) && eye != null;
        }

        public static bool GetBrow(long id, out CharacterBrowConfig brow)
        {
            brow = null;
            return partConfig?.CharacterBrowConfigDic != null && partConfig.CharacterBrowConfigDic.TryGetValue(id, out brow) && brow != null;
        }

        public static bool GetMouth(long id, out CharacterMouthConfig mouth)
        {
            mouth = null;
            return partConfig?.CharacterMouthConfigDic != null && partConfig.CharacterMouthConfigDic.TryGetValue(id, out mouth) && mouth != null;
        }

        public static bool GetNose(long id, out CharacterNoseConfig nose)
        {
            nose = null;
            return partConfig?.CharacterNoseConfigDic != null && partConfig.CharacterNoseConfigDic.TryGetValue(id, out nose) && nose != null;
        }
    }
}
