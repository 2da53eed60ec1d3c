using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the Tag table.</summary>
    public interface ICategoryProvider : IDataObjectProvider
    {
        /// <summary>Tag rows linked to one object through TagLink.</summary>
        IList<IDataObject> GetTagsLinkedToObject(int objectId, int linkTableId);
        /// <summary>Tag rows with distinct names linked to objects of one table, sorted by name.</summary>
        IList<IDataObject> GetUniqueNameSortedTagsLinkedToTable(int linkTableId);
    }
}
