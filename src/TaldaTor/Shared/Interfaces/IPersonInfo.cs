namespace TaldaTor.Shared.Interfaces
{
    /// <summary>A person as seen through IDataService.</summary>
    public interface IPersonInfo
    {
        IPersonName Name { get; }
    }
}
