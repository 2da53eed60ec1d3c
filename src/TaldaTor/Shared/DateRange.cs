namespace TaldaTor.Shared
{
    /// <summary>
    /// A date between two calendar dates: "bet X and Y" or, for a period, "from X to Y". Its
    /// calendar parts, sort key and modifier are those of Begin.
    /// </summary>
    public class DateRange : Date
    {
        public DateRange(Date begin, Date end, bool isPeriod)
        {
            Begin = begin;
            End = end;
            IsPeriod = isPeriod;
        }

        public Date Begin { get; }

        public Date End { get; }

        /// <summary>True for "from ... to ...", false for "between ... and ...".</summary>
        public bool IsPeriod { get; }

        public override int? Year => Begin.Year;

        public override int? Month => Begin.Month;

        public override int? Day => Begin.Day;

        public override Modifier Modifier => Begin.Modifier;

        public override uint SortDate => Begin.SortDate;

        public override Modifier SortModifier => Begin.SortModifier;

        public override string ToString(DateFormatInfo format)
        {
            format = format ?? DateFormatInfo.Default;
            return IsPeriod
                ? format.From + " " + Begin.ToString(format) + " " + format.To + " " + End.ToString(format)
                : format.Between + " " + Begin.ToString(format) + " " + format.And + " " + End.ToString(format);
        }
    }
}
