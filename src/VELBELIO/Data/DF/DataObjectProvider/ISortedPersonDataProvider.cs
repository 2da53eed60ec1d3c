namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Sorted people where a person may also appear once per alternate name (AKA fact).</summary>
    public interface ISortedPersonDataProvider : IUpdatableSortedDataProvider
    {
        bool IsAKARecord(int index);
        void UpdateAKARecord(int akaRecordID);
        long GetIndexByPersonId(int personId, bool considerAka);
    }
}
