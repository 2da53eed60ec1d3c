/*
 * Declares place storage over IDbDataManager: typed Get, InsertObject, SaveObject and
 * RemoveObject, creation from a PlaceName or plain string, lookup by name, counts, async name
 * sorting and several ways to read all places.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using MyFamily.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPlaceManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> PlaceSaved;
        IPlaceProvider PlaceProvider { get; }

        IDbPlace CreatePlace(PlaceName name);

        IDbPlace CreatePlace(string name);

        IDbPlace Get(int id);

        IDbPlace InsertObject(object[] data);

        bool SaveObject(IDbPlace dbDO);

        bool RemoveObject(IDbPlace dbDO);

        IDbPlace GetPlace(string name);

        /// <summary>
        /// Get the total number of places in the database.
        /// </summary>
        int PlaceCount { get; }

        /// <summary>
        /// Counts references for one place, separate from PlaceCount, which covers the whole
        /// database.
        /// </summary>
        int PlaceReferenceCount(IDbPlace place);

        Task<ISortedList<IDbPlace>> GetSortedByName(bool isAscending = true);

        /// <summary>
        /// Use with caution this loads all the IDbPlace in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbPlace> GetAll();
        IList<int> GetAllIDs();

        IEnumerable<IDbPlace> EnumerateAllObjects();
        IEnumerable<IDbPlace> EnumerateAllObjectsUsingNonMainDbAccessor();
        /// <summary>
        /// Takes a start index and a count of places, while GetAll instead returns every place at
        /// once.
        /// </summary>
        IList<IDbPlace> GetRangOfPlaces(int startIndex, Int32 count);
    }
}
