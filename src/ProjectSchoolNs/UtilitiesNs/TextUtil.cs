/*
 * Formats numbers as signed text, rich-text colour tags or percentages, using en-US number
 * formatting for the percent helpers.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using System.Globalization;

    public static class TextUtil
    {
        public static readonly NumberFormatInfo IntegerPercentFormat;

        static TextUtil()
        {
            // A non-read-only en-US culture is created, so its NumberFormat can be edited. Zero
            // percent decimals make "P" round 0.256 to 26%.
            IntegerPercentFormat = new CultureInfo("en-US", false).NumberFormat;
            IntegerPercentFormat.PercentDecimalDigits = 0;
        }

        /// <summary>
        /// Only positive values get a "+"; zero gets no sign, and negatives keep their own minus.
        /// The value uses the current culture.
        /// </summary>
        public static string AddOrMinus(this float v)
        {
            return (v <= 0 ? "" : "+") + v.ToString();
        }

        public static string AddOrMinus(this float v, string formart)
        {
            return (v <= 0 ? "" : "+") + v.ToString(formart);
        }

        public static string AddOrMinus(this int v)
        {
            return (v <= 0 ? "" : "+") + v.ToString();
        }

        /// <summary>
        /// Values at or below zero use the first colour tag; positive values use the second tag and
        /// a "+".
        /// </summary>
        public static string AddOrMinusWithColor(this float v)
        {
            return (v <= 0 ? "<color=#CD1616>" : "<color=#248C00>+") + v.ToString() + "</color>";
        }

        public static string AddOrMinusWithColor(this int v)
        {
            return (v <= 0 ? "<color=#CD1616>" : "<color=#248C00>+") + v.ToString() + "</color>";
        }

        public static string Percent(this float p)
        {
            // Removes any space the culture's percent pattern puts before the sign.
            return p.ToString("P", IntegerPercentFormat).Replace(" ", "");
        }

        public static string Percent1(this float p)
        {
            // Scales by 100 and keeps at most one decimal, so 0.1234 gives "12.3%" and 0.5 gives
            // "50%".
            return (p * 100).ToString("0.#", IntegerPercentFormat).Replace(" ", "") + "%";
        }

        public static string Percent2(this float p)
        {
            // Same, but with up to two decimals: 0.1234 gives "12.34%".
            return (p * 100).ToString("0.##", IntegerPercentFormat).Replace(" ", "") + "%";
        }

        public static string SignedPercent(this float p)
        {
            // The test is p < 0, so zero gets a "+" here, unlike AddOrMinus.
            return (p < 0 ? "" : "+") + p.ToString("P", IntegerPercentFormat).Replace(" ", "");
        }
    }
}
