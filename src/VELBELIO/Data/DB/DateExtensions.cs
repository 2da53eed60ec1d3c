using System;
using System.Globalization;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Codec of the stored date text. The text starts with the packed SDN value of the (first)
    /// date in decimal, so SQL can CAST it to INT:
    /// "P" a calendar date; "P1;P2;B" between P1 and P2; "P1;P2;F" from P1 to P2;
    /// "0;K;n" a keyword date (n = DateKeyword); "0;T;text" a free-text date; "" no text.
    /// </summary>
    public static class DateExtensions
    {
        private const char Separator = ';';

        /// <summary>The stored text of a date; null for null.</summary>
        public static string EncodeDate(this Date date)
        {
            if (date == null)
            {
                return null;
            }
            SDNDate sdn = date as SDNDate;
            if (sdn != null)
            {
                return Number(sdn.Encoded);
            }
            DateRange range = date as DateRange;
            if (range != null)
            {
                return Number(range.Begin.SortDate) + Separator + Number(range.End.SortDate) + Separator + (range.IsPeriod ? "F" : "B");
            }
            KeywordDate keyword = date as KeywordDate;
            if (keyword != null)
            {
                return "0;K;" + ((int)keyword.Keyword).ToString(CultureInfo.InvariantCulture);
            }
            return date.Text.Length == 0 ? string.Empty : "0;T;" + date.Text;
        }

        /// <summary>
        /// The date in stored text; null only for null. Text not in the stored form is read as
        /// date text (DateAuthority) or else kept as a free-text date.
        /// </summary>
        public static Date DecodeDate(this string text)
        {
            if (text == null)
            {
                return null;
            }
            if (text.Trim().Length == 0)
            {
                return new Date(string.Empty);
            }

            string[] parts = text.Split(new[] { Separator }, 3);
            uint first;
            if (parts.Length == 1 && IsPacked(parts[0], out first))
            {
                return new SDNDate(first);
            }
            if (parts.Length == 3)
            {
                if (parts[0] == "0" && parts[1] == "T")
                {
                    return new Date(parts[2]);
                }
                int keyword;
                if (parts[0] == "0" && parts[1] == "K" && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out keyword))
                {
                    return new KeywordDate((DateKeyword)keyword);
                }
                uint second;
                if ((parts[2] == "B" || parts[2] == "F") && IsPacked(parts[0], out first) && IsPacked(parts[1], out second))
                {
                    return new DateRange(new SDNDate(first), new SDNDate(second), parts[2] == "F");
                }
            }

            try
            {
                return (Date)new DateAuthority().ParseDate(text);
            }
            catch (DateParseException)
            {
                return new Date(text);
            }
        }

        /// <summary>Packed SDN value of the (first) date in stored text; 0 when there is none.</summary>
        public static int GetDate1(this string text)
        {
            Date date = text.DecodeDate();
            DateRange range = date as DateRange;
            return (int)SdnOf(range != null ? range.Begin : date);
        }

        /// <summary>Packed SDN value of the end of a range in stored text; 0 when not a range.</summary>
        public static int GetDate2(this string text)
        {
            DateRange range = text.DecodeDate() as DateRange;
            return range == null ? 0 : (int)SdnOf(range.End);
        }

        private static uint SdnOf(Date date)
        {
            SDNDate sdn = date as SDNDate;
            return sdn == null ? 0 : sdn.Encoded;
        }

        private static string Number(uint value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Digits of a packed value of a date in year 1 or later.</summary>
        private static bool IsPacked(string text, out uint value)
        {
            return uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value)
                && (value >> 9) >= MinJulianDay;
        }

        private static readonly int MinJulianDay = SDNDate.ToJulianDay(1, 1, 1);
    }
}
