namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Host data service consulted by the dynamic-filter title and SQL generators.</summary>
    public interface IDataService
    {
        IPersonDataSource People { get; }

        IFactTypeDataSource FactTypes { get; }

        int GetPersonsCountInFilterItemList(int itemId);
    }
}
