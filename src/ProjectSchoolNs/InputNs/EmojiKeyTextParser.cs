/*
 * Turns a KeyIcon tag whose parameter names an InputName value into rich text. If the focus config
 * names an emoji sprite asset, the result is a sprite tag from that asset; otherwise it is the
 * plain enum name. Both forms are wrapped in size 36.
 */
using Zennerix.Common;
using ProjectSchoolNs.FocusNs;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// Emoji（输入按键）文本解析器
    /// </summary>
    public class EmojiKeyTextParser : TextUtility.ICustomTextParser, GenericParseUtility<DynamicPorperty>.ICustomParser
    {
        /// <summary>
        /// 解析Tag
        /// </summary>
        public const string Flag = "KeyIcon";

        /// <inheritdoc />
        public bool TryRepeat(string flag, ParseParmElement parseParmElement, ref DynamicPorperty context,
            ref string repeatString)
        {
            if (flag != Flag)
            {
                return false;
            }

            if (InputManager.Instance == null)
            {
                return false;
            }

            // Enum.TryParse also accepts numeric strings, so a parameter such as "3" maps to that
            // enum value; an unknown name leaves repeatString unchanged and returns false.
            if (System.Enum.TryParse(parseParmElement.ParmName, out InputName inputName))
            {
                if(string.IsNullOrEmpty(FocusManager.Instance.InputActionDisplayConfigMap.EmojiName))
                    repeatString = $"<size=36>{inputName}</size>";
                else
                    repeatString = $"<size=36><sprite=\"{FocusManager.Instance.InputActionDisplayConfigMap.EmojiName}\" name=\"{inputName}\"></size>";
                return true;
            }

            return false;
        }
    }
}
