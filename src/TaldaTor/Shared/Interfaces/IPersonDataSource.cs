namespace TaldaTor.Shared.Interfaces
{
    /// <summary>People as seen through IDataService; Get returns null for an unknown ID.</summary>
    public interface IPersonDataSource
    {
        IPersonInfo Get(int id);
    }
}
