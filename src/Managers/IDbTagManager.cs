/*
 * Declares the tag manager. It covers fetching, saving and removing tags, the tags on a data
 * object and their count, lookup by name with object metadata, creation, and listing by table id.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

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
        /// color and tableId are nullable, while isSystem and emphasize are plain flags.
        /// </summary>
        IDbTag CreateTag(int id, string name, bool isSystem, int? color, bool emphasize, int? tableId);

        IList<IDbTag> GetAllTags(int tableId);
        IList<IDbTag> GetAll();

        IEnumerable<IDbTag> EnumerateAllObjects();
        /// <summary>
        /// Takes the same int table id as GetAllTags above.
        /// </summary>
        IList<IDbTag> GetUniqueNameSortedTagsForTable(int tableId);
    }
}
