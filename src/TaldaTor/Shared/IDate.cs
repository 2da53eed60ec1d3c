namespace TaldaTor.Shared
{
    /// <summary>A genealogy date: its calendar parts (null when unknown) and qualifier.</summary>
    public interface IDate
    {
        int? Year { get; }

        int? Month { get; }

        int? Day { get; }

        Modifier Modifier { get; }

        string ToString(DateFormatInfo format);
    }
}
