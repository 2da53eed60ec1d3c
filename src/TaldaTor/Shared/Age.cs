using System;

namespace TaldaTor.Shared
{
    /// <summary>Completed years from a date to today (unknown month or day count as the 1st).</summary>
    public class Age
    {
        public Age(Date date)
        {
            if (date?.Year == null)
            {
                return;
            }
            DateTime today = DateTime.Today;
            int month = date.Month ?? 1;
            int day = date.Day ?? 1;
            int years = today.Year - date.Year.Value;
            if (today.Month < month || (today.Month == month && today.Day < day))
            {
                years--;
            }
            Years = years;
        }

        public int Years { get; }
    }
}
