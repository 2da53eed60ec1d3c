using TaldaTor.Shared;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Fact types as seen through IDataService.</summary>
    public interface IFactTypeDataSource
    {
        FactTypeData Get(FactTypeID id);
    }
}
