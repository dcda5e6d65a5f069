/*
 * Expands "Input" tags in text into the text shown for an input action. The tag's parameter name
 * picks the mode (Emoji, Display or EoD) and its value names the ActionType. Each mode looks the
 * text up through InputUIUtil. On success the text is written to repeatString and true is
 * returned; on any failure repeatString is left untouched.
 */
using Zennerix.Common;
using ProjectSchoolNs.UINs.InputNs;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入动作文本解析器
    /// </summary>
    public class InputActionTextParser : TextUtility.ICustomTextParser, GenericParseUtility<DynamicPorperty>.ICustomParser
    {
        /// <summary>
        /// 解析Tag
        /// </summary>
        public const string Flag = "Input";

        /// <inheritdoc />
        public bool TryRepeat(string flag, ParseParmElement parseParmElement, ref DynamicPorperty context,
            ref string repeatString)
        {
            // Handles only the "Input" tag; ActionType names that fail to parse fall through and
            // return false.
            if (flag != Flag)
            {
                return false;
            }

            // Without an InputManager instance no tag is expanded, even a valid one.
            if (InputManager.Instance == null)
            {
                return false;
            }

            // Mode names are matched case-sensitively; any other name falls through to the final
            // false.
            switch (parseParmElement.ParmName)
            {
                case "Emoji":
                {
                    // Enum.TryParse also accepts numeric strings, so a value such as "3" parses
                    // even when no member has that number. A null or empty emoji text fails the
                    // Length > 0 pattern and counts as not found.
                    if (System.Enum.TryParse(parseParmElement.Value, out ActionType actionType) &&
                        InputUIUtil.GetEmojiText(actionType) is { Length: > 0 } emojiText)
                    {
                        repeatString = emojiText;
                        return true;
                    }

                    break;
                }
                case "Display":
                {
                    if (System.Enum.TryParse(parseParmElement.Value, out ActionType actionType) &&
                        InputUIUtil.GetDisplayText(actionType) is { Length: > 0 } displayText)
                    {
                        repeatString = displayText;
                        return true;
                    }

                    break;
                }
                // Emoji or Display: tries the emoji first and falls back to the display text when
                // the emoji is empty.
                case "EoD":
                {
                    if (!System.Enum.TryParse(parseParmElement.Value, out ActionType actionType))
                    {
                        break;
                    }

                    if (InputUIUtil.GetEmojiText(actionType) is { Length: > 0 } emojiText)
                    {
                        repeatString = emojiText;
                        return true;
                    }

                    if (InputUIUtil.GetDisplayText(actionType) is { Length: > 0 } displayText)
                    {
                        repeatString = displayText;
                        return true;
                    }

                    break;
                }
            }

            // Reached after a break, when the ActionType did not parse or every looked-up text was
            // empty.
            return false;
        }
    }
}
