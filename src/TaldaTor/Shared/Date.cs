namespace TaldaTor.Shared
{
    /// <summary>
    /// A genealogy date. This base class is a free-text date (no calendar parts); SDNDate,
    /// DateRange and KeywordDate are the other kinds.
    /// </summary>
    public class Date : IDate
    {
        public Date(string text)
        {
            Text = text ?? string.Empty;
        }

        protected Date()
        {
            Text = string.Empty;
        }

        /// <summary>The free text of a text date; empty for the other kinds.</summary>
        public string Text { get; }

        public virtual int? Year => null;

        public virtual int? Month => null;

        public virtual int? Day => null;

        public virtual Modifier Modifier => Modifier.None;

        /// <summary>
        /// Sort key: the encoded SDN value. Dates without a calendar day sort as 1 Jan of
        /// SDNDate.MaxYear, after every real date.
        /// </summary>
        public virtual uint SortDate => SDNDate.Unknown.SortDate;

        public virtual Modifier SortModifier => Modifier;

        /// <summary>A calendar date from an encoded SDN value; null for null or 0.</summary>
        public static Date CreateInstance(uint? sdn)
        {
            if (sdn == null || sdn.Value == 0)
            {
                return null;
            }
            return new SDNDate(sdn.Value);
        }

        /// <summary>A free-text date keeping the text as it is.</summary>
        public static Date CreateInstance(string text)
        {
            return new Date(text);
        }

        public virtual string ToString(DateFormatInfo format)
        {
            return Text;
        }

        public override string ToString()
        {
            return ToString(DateFormatInfo.Default);
        }
    }
}
