/*
 * Checks the codecs that turn dates, person names and places into stored text and back. Dates are
 * parsed by DateAuthority and encoded both as an SDN integer and as a stored string. The stored
 * string's leading integer is what SQL date filters read with CAST, and its first range end
 * shifted right by 9 is a Julian day number. Text that fails to parse is kept verbatim as undated
 * and sorts last. The private helpers give sort keys, years, trimmed name parts and SQLite's CAST
 * of a stored string, so the tests compare the same values the queries use.
 */
using System;
using Mono.Data.Sqlite;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using Xunit;

namespace VELBELIO.Data.NextDB.Tests
{
    /// <summary>
    /// The date and name codecs that sorting, the living check and the date filters rest on.
    /// </summary>
    public class DateAndNameRulesTests
    {
        /// <summary>
        /// The sort key of the maximum year with no month or day; every undated or unparsable text
        /// is expected to sort with this key, after all real dates.
        /// </summary>
        private static readonly uint Undated = SDNDate.Encode(SDNDate.MaxYear, null, null).Value;

        [Theory]
        [InlineData(1850, 3, 3, Modifier.None)]
        [InlineData(2000, 2, 29, Modifier.Calculated)]
        [InlineData(1900, 3, null, Modifier.About)]
        [InlineData(1900, null, null, Modifier.Before)]
        [InlineData(1, 1, 1, Modifier.After)]
        [InlineData(SDNDate.MaxYear, 12, 31, Modifier.Estimated)]
        public void SdnEncoding_RoundTripsPartsAndModifier(int year, int? month, int? day, Modifier modifier)
        {
            // A value that has been encoded, turned into a stored string and decoded again must
            // still have the same year, month, day, modifier and sort value, including the extreme
            // years 1 and MaxYear.
            uint encoded = SDNDate.Encode(year, month, day, modifier).Value;
            Date date = Date.CreateInstance(encoded).EncodeDate().DecodeDate();

            Assert.Equal(year, date.Year);
            Assert.Equal(month, date.Month);
            Assert.Equal(day, date.Day);
            Assert.Equal(modifier, date.Modifier);
            Assert.Equal(encoded, date.SortDate);
        }

        [Theory]
        [InlineData("1 Jan 2000", 2451545)]
        [InlineData("2000", 2451545)]
        [InlineData("abt Jan 2000", 2451545)]
        [InlineData("bet 2000 and 2010", 2451545)]
        [InlineData("31 Dec 1999", 2451544)]
        [InlineData("1 Jan 1970", 2440588)]
        [InlineData("17 Nov 1858", 2400001)]
        [InlineData("15 Oct 1582", 2299161)]
        public void StoredDate_ShiftedBy9_IsTheJulianDayNumber(string text, int julianDay)
        {
            // The nine bits dropped by the shift are not part of the day count. A year only, a
            // month only, "abt" and a "bet" range all resolve to their first day, so "2000" and
            // "bet 2000 and 2010" both give 2451545, the same as "1 Jan 2000".
            string stored = ((Date)new DateAuthority().ParseDate(text)).EncodeDate();

            Assert.Equal(julianDay, stored.GetDate1() >> 9);
        }

        [Theory]
        [InlineData("31 Dec 1849", "1 Jan 1850")]
        [InlineData("1 Jan 1850", "1850")]
        [InlineData("1850", "2 Jan 1850")]
        [InlineData("Feb 1850", "1 Mar 1850")]
        [InlineData("28 Feb 1900", "1 Mar 1900")]
        [InlineData("29 Feb 2000", "1 Mar 2000")]
        [InlineData("bet 1900 and 1950", "1910")]
        [InlineData("1 Jan 1", "1 Jan 1000")]
        [InlineData("31 Dec 4999", "no date known")]
        [InlineData("31 Dec 4999", "")]
        public void EncodedValues_FollowCalendarOrder_AndUndatedSortsLast(string earlier, string later)
        {
            // Both sides go through decode and encode, so each comparison uses the stored form
            // that ends up in the database.
            string storedEarlier = earlier.DecodeDate().EncodeDate();
            string storedLater = later.DecodeDate().EncodeDate();

            // Partial dates sort as their first day plus something: "1 Jan 1850" comes before
            // "1850", and "1850" comes before "2 Jan 1850".
            Assert.True(SortKey(storedEarlier) < SortKey(storedLater));
            // A zero first end marks text that is not a date; that happens only with the "no date
            // known" and empty rows.
            if (storedLater.GetDate1() != 0)
            {
                // The date filter: CAST(Fact.Date AS INT) < (int)SDNDate.Encode(...) of the later date.
                IDate bound = new DateAuthority().ParseDate(later);
                // This is the same test a date filter runs in SQL, so the stored string's integer
                // prefix must keep calendar order against the encoded bound.
                Assert.True(SqlCast(storedEarlier) < (int)SDNDate.Encode(bound.Year, bound.Month, bound.Day, bound.Modifier));
            }
            else
            {
                // Undated text takes the maximum year as its sort key, so even "31 Dec 4999" sorts
                // before it.
                Assert.Equal(Undated, SortKey(storedLater));
                Assert.Equal(SDNDate.MaxYear, storedLater.DecodeDate().Validate().Item1.Year);
            }
        }

        [Theory]
        [InlineData("1900", 1900, null, null, Modifier.None)]
        [InlineData("Mar 1900", 1900, 3, null, Modifier.None)]
        [InlineData("3 Mar 1850", 1850, 3, 3, Modifier.None)]
        [InlineData("March 3, 1850", 1850, 3, 3, Modifier.None)]
        [InlineData("1850-03-03", 1850, 3, 3, Modifier.None)]
        [InlineData("abt 1900", 1900, null, null, Modifier.About)]
        [InlineData("  ABT.  Sept 1900 ", 1900, 9, null, Modifier.About)]
        [InlineData("est 1900", 1900, null, null, Modifier.Estimated)]
        [InlineData("cal 1900", 1900, null, null, Modifier.Calculated)]
        [InlineData("bef 1850", 1850, null, null, Modifier.Before)]
        [InlineData("aft 1850", 1850, null, null, Modifier.After)]
        [InlineData("bet 1900 and 1910", 1900, null, null, Modifier.None)]
        [InlineData("from 1900 to 1910", 1900, null, null, Modifier.None)]
        public void ParseDate_ReadsParts_StoresTheFilterInteger_AndRereadsItsText(string text, int year, int? month, int? day, Modifier modifier)
        {
            var authority = new DateAuthority();
            IDate date = authority.ParseDate(text);
            // Stored text must start with the SDN integer, because CAST keeps only the leading
            // digits; the last assert requires that ToString parses back to the same stored
            // string.
            string stored = ((Date)date).EncodeDate();

            // For "bet" and "from" ranges the parts are those of the first end, with the modifier
            // None.
            Assert.Equal(year, date.Year);
            Assert.Equal(month, date.Month);
            Assert.Equal(day, date.Day);
            Assert.Equal(modifier, date.Modifier);
            Assert.Equal((int)SDNDate.Encode(year, month, day, modifier), SqlCast(stored));
            Assert.Equal(stored, ((Date)authority.ParseDate(date.ToString())).EncodeDate());
        }

        [Theory]
        [InlineData("hello")]
        [InlineData("31 Feb 1900")]
        [InlineData("29 Feb 1900")]
        [InlineData("Mar")]
        [InlineData("0")]
        [InlineData("bet 1900 and later")]
        [InlineData("from 1900")]
        [InlineData("")]
        public void ParseDate_RejectsNonDates_AndTheCodecKeepsThemAsUndatedText(string text)
        {
            var authority = new DateAuthority();
            string failed = null;
            // The handler records the failed text, so the event is expected to fire before the
            // throw, and with the text unchanged.
            authority.ParseFailure += (s, e) => failed = e.Text;

            Assert.Throws<DateParseException>(() => authority.ParseDate(text));
            Assert.Equal(text, failed);

            // Text that does not parse still survives the codec word for word, with a zero first
            // end and the undated sort key.
            string stored = text.DecodeDate().EncodeDate();
            Assert.Equal(text, stored.DecodeDate().ToString());
            Assert.Equal(0, stored.GetDate1());
            Assert.Equal(Undated, SortKey(stored));
        }

        [Theory]
        [InlineData("bet 1900 and 1910", 1900, 1910)]
        [InlineData("from 3 Mar 1850 to 1860", 1850, 1860)]
        [InlineData("abt 1900", 1900, 0)]
        [InlineData("free text", 0, 0)]
        [InlineData("", 0, 0)]
        [InlineData(null, 0, 0)]
        public void GetDate1AndGetDate2_GiveTheRangeEnds_OrZero(string text, int year1, int year2)
        {
            // A null text stays null through the null-conditional calls, so GetDate1 and GetDate2
            // must give 0 on a null string.
            string stored = text?.DecodeDate().EncodeDate();

            Assert.Equal(stored, stored?.DecodeDate().EncodeDate());
            // Single dates give their year at the first end and 0 at the second; free text and
            // empty text give 0 at both.
            Assert.Equal(year1, YearOf(stored.GetDate1()));
            Assert.Equal(year2, YearOf(stored.GetDate2()));
        }

        [Theory]
        [InlineData(30, 0, false, 30)]
        [InlineData(30, -1, false, 30)]
        [InlineData(30, 1, false, 29)]
        [InlineData(120, 0, true, 120)]
        public void Age_CountsCompletedYears(int yearsAgo, int dayOffset, bool yearOnly, int expected)
        {
            // A day offset of 1 puts the birthday tomorrow, so 30 years back counts only 29
            // completed years; an offset of -1 (yesterday) still counts 30.
            DateTime birth = DateTime.Today.AddYears(-yearsAgo).AddDays(dayOffset);
            // The 120-year row encodes the year only, and still counts the full 120.
            uint? encoded = yearOnly
                ? SDNDate.Encode(birth.Year, null, null)
                : SDNDate.Encode(birth.Year, birth.Month, birth.Day);

            Assert.Equal(expected, new Age(new SDNDate(encoded, Modifier.None)).Years);
        }

        [Theory]
        [InlineData("John Henry", "Smith", "Jr.", "John Henry /Smith/ Jr.", "John Henry Smith Jr.", "Smith, John Henry Jr.")]
        [InlineData("  Mary   Ann ", "de la Cruz", null, "Mary Ann /de la Cruz/", "Mary Ann de la Cruz", "de la Cruz, Mary Ann")]
        [InlineData("John", "", "", "John //", "John", "John")]
        [InlineData(null, "Smith", null, "/Smith/", "Smith", "Smith")]
        [InlineData("", null, " ", "//", "", "")]
        public void PersonName_EncodesAndDecodesTheNameColumns(string given, string surname, string suffix, string text, string full, string reversed)
        {
            // Given names, the surname between slashes and the suffix are joined with single
            // spaces; an all-empty name encodes as "//", which EncodeOrEmpty turns into "".
            PersonName name = PersonName.Decode(PersonName.Encode(given, surname, suffix));

            Assert.Equal(text, PersonName.Encode(given, surname, suffix));
            Assert.Equal(text == "//" ? string.Empty : text, PersonName.EncodeOrEmpty(given, surname, suffix));
            // FindPerson matches GivenName/FamilyName/NameSuffix columns with "=": parts are trimmed, never null.
            Assert.Equal(Clean(given), name.GivenName);
            Assert.Equal(Clean(surname), name.FamilyName);
            Assert.Equal(Clean(suffix), name.NameSuffix);
            Assert.Equal(full, name.FullName);
            // The reversed form puts the surname first with a comma, but falls back to the given
            // name alone when there is no surname, for example "John".
            Assert.Equal(reversed, name.FullNameReversed);
        }

        [Theory]
        [InlineData("John Henry Smith", "John Henry", "Smith")]
        [InlineData("Madonna", "Madonna", "")]
        [InlineData(null, "", "")]
        public void PersonName_ReadsTextWithoutSlashes_LastWordAsSurname(string text, string given, string surname)
        {
            // Without slashes the last word becomes the surname, a single word stays a given name,
            // and null gives two empty parts.
            PersonName name = PersonName.Decode(text);

            Assert.Equal(given, name.GivenName);
            Assert.Equal(surname, name.FamilyName);
        }

        [Theory]
        [InlineData("Boston, Suffolk, Massachusetts, USA", null, 0.0, 0.0, "Boston, Suffolk, Massachusetts, USA")]
        [InlineData("Paris, France", 42, 48.8566, 2.3522, "Paris, France")]
        [InlineData(null, 7, -33.5, 151.25, "#7 (-33.5, 151.25)")]
        public void PlaceName_RoundTripsTextIdAndCoordinates(string text, int? placeId, double latitude, double longitude, string shown)
        {
            // The stored string starts with the place text, and the id and coordinates follow it.
            string stored = new PlaceName(text, placeId, latitude, longitude).EncodePlaceName();
            PlaceName place = stored.DecodePlaceName();

            Assert.StartsWith(text ?? string.Empty, stored);
            Assert.Equal(text, place.Text);
            Assert.Equal(placeId, place.PlaceId);
            Assert.Equal(latitude, place.Latitude);
            Assert.Equal(longitude, place.Longitude);
            // With no text, ToString shows the id and coordinates, as in "#7 (-33.5, 151.25)".
            Assert.Equal(shown, place.ToString());
        }

        private static uint SortKey(string stored)
        {
            // Validate is applied before SortDate, so undated and unparsable text both get the
            // maximum-year key, not 0.
            return stored.DecodeDate().Validate().Item1.SortDate;
        }

        private static int YearOf(int sdn)
        {
            // Zero stands for a missing range end and maps to year 0 without being decoded.
            return sdn == 0 ? 0 : Date.CreateInstance((uint)sdn).Year.Value;
        }

        private static string Clean(string part)
        {
            // Trims the ends, collapses runs of spaces and turns null into "", which is the form
            // the name parts are expected to come back in.
            return string.Join(" ", (part ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>SQLite's CAST(text AS INT), as the date filters apply it to Fact.Date.</summary>
        private static long SqlCast(string stored)
        {
            // An in-memory database gives SQLite's own text-to-integer rule: CAST keeps the
            // longest leading integer of the text and gives 0 when there is none.
            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT CAST(? AS INT)";
                    command.Parameters.Add(new SqliteParameter { Value = stored });
                    return Convert.ToInt64(command.ExecuteScalar());
                }
            }
        }
    }
}
