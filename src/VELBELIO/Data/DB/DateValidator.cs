using System;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB
{
    /// <summary>Gives the dates that sort keys are taken from.</summary>
    public static class DateValidator
    {
        /// <summary>
        /// Item1: the calendar date to sort by (a range's Begin), never null: dates with no
        /// calendar day (null, free text, keywords) give 1 Jan SDNDate.MaxYear, sorting last.
        /// Item2: the range, or null.
        /// </summary>
        public static Tuple<Date, DateRange> Validate(this Date date)
        {
            DateRange range = date as DateRange;
            Date start = range != null ? range.Begin : date;
            if (!(start is SDNDate))
            {
                start = SDNDate.Unknown;
            }
            return Tuple.Create(start, range);
        }
    }
}
