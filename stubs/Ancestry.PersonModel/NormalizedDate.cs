// Stand-in for the outside person-model library: plain data filled by the caller.
namespace Ancestry.Facts.Date
{
    /// <summary>A standardized event date; a part that is not known is null.</summary>
    public class NormalizedDate
    {
        public int? Year { get; set; }
        public int? Month { get; set; }
        public int? Day { get; set; }
    }
}
