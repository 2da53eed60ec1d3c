namespace VELBELIO.Shared.SortedList
{
    /// <summary>
    /// How a sorted list uses a list of record ids.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>Only the records whose ids are in the list.</summary>
        ShowFiltered = 0,

        /// <summary>The rest: all records except those whose ids are in the list.</summary>
        Residence = 1
    }
}
