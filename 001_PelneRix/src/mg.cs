using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelneRix
{
    /// <summary>
    /// Library globals: flags the program sets at start-up, the library's log sink and small
    /// parsing and formatting helpers. The dialog helpers live in another part of this class.
    /// </summary>
    public static partial class mg
    {
        public static bool bEmbedded = false;
        public static bool m_bTouchMode = false;
        public static bool m_bPrintingReport = false;
        public static Logging.Logger Logger = null;

        private static string DecimalSeparator
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
        }

        public static bool IsNullOrWhiteSpace(string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Unparsable text gives 0.
        /// </summary>
        public static int IntTryParse(string str)
        {
            int.TryParse(str, out int ret);
            return ret;
        }

        /// <summary>
        /// Unparsable text gives 0. Parsing follows the current culture.
        /// </summary>
        public static double DoubleTryParse(string str)
        {
            double.TryParse(str, out double ret);
            return ret;
        }

        /// <summary>
        /// Parses the text left by StripToNum, so "12 A" gives 12 and "A4000" gives 4000. Only the
        /// first decimal separator is kept: the version "1.10.2" gives 1.102.
        /// </summary>
        public static double DoubleTryParseStrip(string str)
        {
            return DoubleTryParse(StripToNum(str));
        }

        /// <summary>
        /// Parses the number at the start of the text and ignores the unit after it; a "k" or "M"
        /// prefix on the unit scales the number, so "800 A" gives 800 and "1.2 kA" gives 1200.
        /// </summary>
        public static double DoubleTryParseUnits(string str)
        {
            if (str == null) return 0;
            str = str.Trim();
            int ndx = 0;
            while (ndx < str.Length && (char.IsDigit(str[ndx]) || str[ndx] == '-' || str[ndx] == '+' ||
                   DecimalSeparator.IndexOf(str[ndx]) >= 0))
            {
                ndx++;
            }
            double ret = DoubleTryParse(str.Substring(0, ndx));
            string unit = str.Substring(ndx).Trim();
            if (unit.Length > 1 && char.IsLetter(unit[1]))
            {
                if (unit[0] == 'k') ret *= 1000;
                else if (unit[0] == 'M') ret *= 1000000;
            }
            return ret;
        }

        /// <summary>
        /// True when the text is not empty and holds only digits, a sign and decimal separators.
        /// </summary>
        public static bool IsStringAllNumeric(string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            return str.All(c => char.IsDigit(c) || c == '-' || DecimalSeparator.IndexOf(c) >= 0);
        }

        /// <summary>
        /// The numeric part of the text: digits, a minus sign and the first decimal separator.
        /// "-12.5 ms" gives "-12.5".
        /// </summary>
        public static string StripToNum(string str)
        {
            if (str == null) return "";
            string ret = "";
            bool haveSeparator = false;
            foreach (char c in str)
            {
                if (char.IsDigit(c) || c == '-')
                {
                    ret += c;
                }
                else if (!haveSeparator && DecimalSeparator.IndexOf(c) >= 0)
                {
                    ret += c;
                    haveSeparator = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// The text with the number taken out, so "500 ms" gives " ms" (callers trim it).
        /// </summary>
        public static string RemoveNumber(string str)
        {
            if (str == null) return "";
            return new string(str.Where(c => !(char.IsDigit(c) || c == '-' || c == '+' ||
                DecimalSeparator.IndexOf(c) >= 0)).ToArray());
        }

        public static double SetDecimals(double value, int numDecimals)
        {
            return Math.Round(value, numDecimals, MidpointRounding.AwayFromZero);
        }

        public static double TrimToNumDecimals(double value, int numDecimals)
        {
            return SetDecimals(value, numDecimals);
        }

        public static string ToCsvString(List<string> list, string seperator)
        {
            return string.Join(seperator, list);
        }

        public static string OnOffStr(bool on)
        {
            return on ? Properties.Resources.On : Properties.Resources.Off;
        }

        /// <summary>
        /// The options-picker entry that leads to ChangePageBreak, showing the current setting.
        /// </summary>
        public static string PageBreakString(bool pageBreak)
        {
            return Properties.Resources.PageBreak + ": " + OnOffStr(pageBreak);
        }
    }
}
