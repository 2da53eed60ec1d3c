/*
 * Declares tag storage: lookup, insertion, save and removal by id, and creation from explicit
 * field values. Tags can be found for one data object, by name within a prototype, or by table id.
 * TagSaved notifies subscribers.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbTagManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> TagSaved;
        ICategoryProvider TagProvider { get; }

        IDbTag Get(int id);
        IDbTag InsertObject(object[] data);
        bool SaveObject(IDbTag dbDO);
        bool RemoveObject(IDbTag dbDO);

        IList<IDbTag> GetTags(IDbDataObject dbObj);
        int GetTagsCount(IDbDataObject dbObj);
        IDbTag GetTag(string name, IDbDataObjectMetaData prototype);
        /// <summary>
        /// color and tableId are nullable, so callers may leave them unset.
        /// </summary>
        IDbTag CreateTag(int id, string name, bool isSystem, int? color, bool emphasize, int? tableId);
        IList<IDbTag> GetAllTags(int tableId);
        IList<IDbTag> GetAll();
        

        IEnumerable<IDbTag> EnumerateAllObjects();
    }
}
