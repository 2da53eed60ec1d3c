/*
 * Supplies the fixed English words that date ToString methods use: range words, month
 * abbreviations, qualifier words and keyword names. The qualifier words are short forms that
 * DateAuthority's Qualified pattern also accepts.
 */
using System.Globalization;

namespace TaldaTor.Shared
{
    /// <summary>Words used to show dates ("3 Mar 1850", "abt 1850", "bet 1850 and 1860").</summary>
    public class DateFormatInfo
    {
        private static readonly string[] MonthNames =
            { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        public static DateFormatInfo Default { get; } = new DateFormatInfo();

        public string Between => "bet";

        public string And => "and";

        public string From => "from";

        public string To => "to";

        public string GetMonthName(int month)
        {
            // Months outside 1-12 show as their number in invariant digits, so 13 gives "13".
            return month >= 1 && month <= 12 ? MonthNames[month - 1] : month.ToString(CultureInfo.InvariantCulture);
        }

        public string GetModifierText(Modifier modifier)
        {
            switch (modifier)
            {
                case Modifier.About: return "abt";
                case Modifier.Estimated: return "est";
                case Modifier.Calculated: return "cal";
                case Modifier.Before: return "bef";
                case Modifier.After: return "aft";
                // Modifier.None and any value not listed give an empty string.
                default: return string.Empty;
            }
        }

        public string GetKeywordText(DateKeyword keyword)
        {
            // BeforeCurrentCalendar prints as "BIC"; any other keyword prints its enum name.
            return keyword == DateKeyword.BeforeCurrentCalendar ? "BIC" : keyword.ToString();
        }
    }
}
