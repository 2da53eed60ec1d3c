using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Implemented by sorted providers whose rows are custom query results.</summary>
    public interface ICustomSelectedSortedDataExtension
    {
        IDataObject GetCustomObjectByIndex(int index);
    }
}
