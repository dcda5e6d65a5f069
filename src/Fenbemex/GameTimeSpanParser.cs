/*
 * Strips an optional leading minus and splits the text on colons. Days come from before a dot in
 * the first part, and an optional fraction after the seconds becomes milliseconds.
 */
using System;
using System.Globalization;

namespace Fenbemex
{
    /// <summary>
    /// 解析 "[d.]hh:mm[:ss[.fff]]" 形式的游戏时间段，如 "1.08:00:00" 为 1 天 8 小时
    /// </summary>
    public static class GameTimeSpanParser
    {
        public static GameTimeSpan Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            text = text.Trim();
            bool negative = text.StartsWith("-");
            if (negative)
            {
                text = text.Substring(1);
            }

            int days = 0;
            var parts = text.Split(':');
            var first = parts[0];
            int dot = first.IndexOf('.');
            // A dot in the first part splits days from hours, as in "1.08:00". A lone number with
            // no colon is read as whole days, so "5" means 5 days.
            if (dot >= 0)
            {
                days = ParseInt(first.Substring(0, dot));
                first = first.Substring(dot + 1);
            }
            else if (parts.Length == 1)
            {
                days = ParseInt(first);
                first = "0";
            }

            int hours = ParseInt(first);
            int minutes = parts.Length > 1 ? ParseInt(parts[1]) : 0;
            int seconds = 0;
            int millis = 0;
            if (parts.Length > 2)
            {
                var secText = parts[2];
                int secDot = secText.IndexOf('.');
                if (secDot >= 0)
                {
                    var fraction = secText.Substring(secDot + 1);
                    // The fraction is read as a decimal, so ".5" and ".500" both give half of
                    // MillisPerSecond, rounded to whole milliseconds.
                    millis = (int)Math.Round(double.Parse("0." + fraction, CultureInfo.InvariantCulture) * GameDateStandard.Instance.MillisPerSecond);
                    secText = secText.Substring(0, secDot);
                }

                seconds = ParseInt(secText);
            }

            // Checked only after the first three parts are parsed, so a number error in them is
            // reported before the extra-part error.
            if (parts.Length > 3)
            {
                throw new FormatException("Bad game time span: " + text);
            }

            var span = new GameTimeSpan(days, hours, minutes, seconds, millis);
            // The sign applies to the whole span: "-0:30" is minus 30 minutes.
            return negative ? -span : span;
        }

        private static int ParseInt(string text)
        {
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
