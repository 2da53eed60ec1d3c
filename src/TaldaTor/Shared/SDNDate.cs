namespace TaldaTor.Shared
{
    /// <summary>
    /// A calendar date (Gregorian) packed as (serial day number &lt;&lt; 9) | flags, where the
    /// serial day number is the Julian day number (2451545 = 1 Jan 2000). Flags: bits 0-2 the
    /// Modifier, bit 3 day unknown, bit 4 month unknown. A year-only date packs 1 Jan of that year,
    /// a year-month date the 1st of that month.
    /// </summary>
    public class SDNDate : Date
    {
        /// <summary>Latest year a date may have; also stored as the year of "no date".</summary>
        public const int MaxYear = 5000;

        private const uint ModifierMask = 7;
        private const uint NoDayFlag = 8;
        private const uint NoMonthFlag = 16;

        /// <summary>Stand-in for "no calendar date": 1 Jan MaxYear, sorting after every real date.</summary>
        internal static readonly SDNDate Unknown = new SDNDate(Encode(MaxYear, null, null).Value);

        private readonly int _year;
        private readonly int _month;
        private readonly int _day;

        public SDNDate(uint? encoded, Modifier modifier)
            : this((encoded.GetValueOrDefault() & ~ModifierMask) | ((uint)modifier & ModifierMask))
        {
        }

        internal SDNDate(uint encoded)
        {
            Encoded = encoded;
            FromJulianDay((int)(encoded >> 9), out _year, out _month, out _day);
        }

        /// <summary>The packed value: (Julian day number &lt;&lt; 9) | flags.</summary>
        public uint Encoded { get; }

        public override int? Year => _year;

        public override int? Month => (Encoded & NoMonthFlag) != 0 ? (int?)null : _month;

        public override int? Day => (Encoded & (NoMonthFlag | NoDayFlag)) != 0 ? (int?)null : _day;

        public override Modifier Modifier => (Modifier)(Encoded & ModifierMask);

        public override uint SortDate => Encoded;

        /// <summary>
        /// Packs a date; month and day may be null (year-only, year-month). Null when year is null.
        /// </summary>
        public static uint? Encode(int? year, int? month, int? day, Modifier modifier = Modifier.None)
        {
            if (year == null)
            {
                return null;
            }
            uint flags = (uint)modifier & ModifierMask;
            if (month == null)
            {
                flags |= NoMonthFlag | NoDayFlag;
            }
            else if (day == null)
            {
                flags |= NoDayFlag;
            }
            int jdn = ToJulianDay(year.Value, month ?? 1, month == null ? 1 : day ?? 1);
            return ((uint)jdn << 9) | flags;
        }

        /// <summary>Julian day number of a proleptic Gregorian date.</summary>
        public static int ToJulianDay(int year, int month, int day)
        {
            int a = (14 - month) / 12;
            int y = year + 4800 - a;
            int m = month + 12 * a - 3;
            return day + (153 * m + 2) / 5 + 365 * y + y / 4 - y / 100 + y / 400 - 32045;
        }

        /// <summary>Proleptic Gregorian date of a Julian day number.</summary>
        public static void FromJulianDay(int jdn, out int year, out int month, out int day)
        {
            int a = jdn + 32044;
            int b = (4 * a + 3) / 146097;
            int c = a - 146097 * b / 4;
            int d = (4 * c + 3) / 1461;
            int e = c - 1461 * d / 4;
            int m = (5 * e + 2) / 153;
            day = e - (153 * m + 2) / 5 + 1;
            month = m + 3 - 12 * (m / 10);
            year = 100 * b + d - 4800 + m / 10;
        }

        /// <summary>E.g. "3 Mar 1850", "abt Mar 1850", "bef 1850".</summary>
        public override string ToString(DateFormatInfo format)
        {
            format = format ?? DateFormatInfo.Default;
            string text = Year.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (Month != null)
            {
                text = format.GetMonthName(Month.Value) + " " + text;
                if (Day != null)
                {
                    text = Day.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + text;
                }
            }
            string prefix = format.GetModifierText(Modifier);
            return string.IsNullOrEmpty(prefix) ? text : prefix + " " + text;
        }
    }
}
