/*
 * Turns free date text into an SDNDate, or a DateRange of two SDNDates, and raises ParseFailure
 * before throwing when nothing fits. ParseDate normalises the text, tries the between pattern,
 * then the from-to pattern, and otherwise reads one date. ParseSingle strips a qualifier, reads
 * ISO or space- and comma-separated tokens through ToNumber and ToMonth, and checks the year,
 * month and day ranges before encoding. The patterns and month list are static and read-only,
 * shared by every instance.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TaldaTor.Shared
{
    /// <summary>
    /// Reads genealogy date text (English): "1900", "Mar 1900", "3 Mar 1850", "March 3, 1850",
    /// "1850-03-03", with an optional qualifier ("abt", "est", "cal", "bef", "aft" and their long
    /// forms), and ranges "bet X and Y", "from X to Y".
    /// </summary>
    public class DateAuthority
    {
        /// <summary>
        /// The lazy first group stops at the first " and " or " &amp; ", so "bet 1850 and 1860"
        /// splits into "1850" and "1860".
        /// </summary>
        private static readonly Regex Between = new Regex(@"^(?:bet|btw|between)\.?\s+(.+?)\s+(?:and|&)\s+(.+)$");
        private static readonly Regex Period = new Regex(@"^from\s+(.+?)\s+to\s+(.+)$");
        /// <summary>
        /// A dot may follow any qualifier word; "ca" is tried before "c", yet "c 1850" still
        /// matches through "c".
        /// </summary>
        private static readonly Regex Qualified = new Regex(@"^(abt|about|circa|ca|c|approx|est|estimated|cal|calc|calculated|bef|before|aft|after)\.?\s+(.+)$");
        /// <summary>
        /// "1850-03" gives year and month only; "1850-03-03" adds the day.
        /// </summary>
        private static readonly Regex Iso = new Regex(@"^(\d{1,4})-(\d{1,2})(?:-(\d{1,2}))?$");
        private static readonly string[] Months =
            { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };

        /// <summary>Raised for text that is not a date, just before ParseDate throws.</summary>
        public event EventHandler<DateParseEventArgs> ParseFailure;

        /// <summary>The date in the text; throws DateParseException when there is none.</summary>
        public IDate ParseDate(string text)
        {
            // Trimmed, lower-cased, with each run of whitespace made one space, so "  Abt   Mar
            // 1900 " becomes "abt mar 1900"; null becomes empty.
            string s = Regex.Replace((text ?? string.Empty).Trim().ToLowerInvariant(), @"\s+", " ");
            Date date = null;
            if (s.Length > 0)
            {
                Match range = Between.Match(s);
                bool isPeriod = false;
                if (!range.Success)
                {
                    range = Period.Match(s);
                    isPeriod = range.Success;
                }
                if (range.Success)
                {
                    SDNDate begin = ParseSingle(range.Groups[1].Value);
                    SDNDate end = ParseSingle(range.Groups[2].Value);
                    // Both ends must read as dates; if either fails, date stays null and the text
                    // fails as a whole rather than being read as one date.
                    if (begin != null && end != null)
                    {
                        date = new DateRange(begin, end, isPeriod);
                    }
                }
                else
                {
                    date = ParseSingle(s);
                }
            }

            if (date == null)
            {
                // Empty text reaches here too; handlers get the original text, which may be null,
                // before the exception.
                ParseFailure?.Invoke(this, new DateParseEventArgs(text));
                throw new DateParseException(text);
            }
            return date;
        }

        private static SDNDate ParseSingle(string s)
        {
            Modifier modifier = Modifier.None;
            Match q = Qualified.Match(s);
            if (q.Success)
            {
                // A qualifier belongs to one date, so in a range each end carries its own and
                // DateRange reports Begin's.
                modifier = ToModifier(q.Groups[1].Value);
                s = q.Groups[2].Value;
            }

            int? year = null, month = null, day = null;
            Match iso = Iso.Match(s);
            if (iso.Success)
            {
                year = int.Parse(iso.Groups[1].Value, CultureInfo.InvariantCulture);
                month = int.Parse(iso.Groups[2].Value, CultureInfo.InvariantCulture);
                if (iso.Groups[3].Success)
                {
                    day = int.Parse(iso.Groups[3].Value, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // "March 3, 1850" splits into "march", "3" and "1850".
                string[] t = s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                int m;
                switch (t.Length)
                {
                    case 1:
                        year = ToNumber(t[0]);
                        break;
                    case 2:
                        // Two tokens need the month first: "mar 1900" reads, "1900 mar" does not.
                        if ((m = ToMonth(t[0])) > 0)
                        {
                            month = m;
                            year = ToNumber(t[1]);
                        }
                        break;
                    // Day-month-year is tried before month-day-year: "3 mar 1850" and "march 3,
                    // 1850" both give day 3, month 3, year 1850, and "3" is never a month because
                    // ToMonth needs three letters.
                    case 3:
                        if ((m = ToMonth(t[1])) > 0)
                        {
                            day = ToNumber(t[0]);
                        }
                        else if ((m = ToMonth(t[0])) > 0)
                        {
                            day = ToNumber(t[1]);
                        }
                        // When the day token is not a number, month and year stay unset, so the
                        // date fails below.
                        if (m > 0 && day != null)
                        {
                            month = m;
                            year = ToNumber(t[2]);
                        }
                        break;
                }
            }

            // Every path that set no year ends here, including four or more tokens.
            if (year == null || year < 1 || year > SDNDate.MaxYear)
            {
                return null;
            }
            if (month != null && (month < 1 || month > 12))
            {
                return null;
            }
            // Day is only set together with month, so month has a value here; this check rejects
            // "29 feb 1900" but accepts "29 feb 2000".
            if (day != null && (day < 1 || day > DateTime.DaysInMonth(Math.Max(year.Value, 1), month.Value)))
            {
                return null;
            }
            return new SDNDate(SDNDate.Encode(year, month, day, modifier), modifier);
        }

        private static Modifier ToModifier(string word)
        {
            switch (word)
            {
                case "est":
                case "estimated":
                    return Modifier.Estimated;
                case "cal":
                case "calc":
                case "calculated":
                    return Modifier.Calculated;
                case "bef":
                case "before":
                    return Modifier.Before;
                case "aft":
                case "after":
                    return Modifier.After;
                default:
                    // Every other word the Qualified pattern admits (abt, about, circa, ca, c,
                    // approx) means About.
                    return Modifier.About;
            }
        }

        private static int? ToNumber(string token)
        {
            int n;
            // At most four characters, digits only: NumberStyles.None rejects signs, spaces and
            // separators, so "-5" and "12345" both give null.
            return token.Length <= 4 && int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out n) ? n : (int?)null;
        }

        /// <summary>1..12 for a month name or its abbreviation ("mar", "mar.", "sept"), else 0.</summary>
        private static int ToMonth(string token)
        {
            token = token.TrimEnd('.');
            if (token.Length < 3)
            {
                return 0;
            }
            for (int i = 0; i < Months.Length; i++)
            {
                // Prefix match in calendar order: "mar" gives 3 before "may" is tried, "jun" gives
                // 6, "sept" gives 9; a token longer than the name, such as "marchx", fails.
                if (Months[i].StartsWith(token, StringComparison.Ordinal))
                {
                    return i + 1;
                }
            }
            return 0;
        }
    }
}
