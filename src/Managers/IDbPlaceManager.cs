/*
 * Declares the place data manager. It covers creating, fetching, saving and removing places,
 * lookup by name, counts, sorted and paged listing, and queries that tie places to persons. A
 * place provider and a save event are also exposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPlaceManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> PlaceSaved;
        IPlaceProvider PlaceProvider { get; }

        /// <summary>
        /// The two overloads accept either a PlaceName or a plain string.
        /// </summary>
        IDbPlace CreatePlace(PlaceName name);
        IDbPlace CreatePlace(string name);
        IDbPlace Get(int id);
        IDbPlace InsertObject(object[] data);
        bool SaveObject(IDbPlace dbDO);
        bool RemoveObject(IDbPlace dbDO);

        IDbPlace GetPlace(string name);

        int PlaceCount { get; }

        int PlaceReferenceCount(IDbPlace place);
        /// <summary>
        /// Async, and ascending unless the caller passes false.
        /// </summary>
        Task<ISortedList<IDbPlace>> GetSortedByName(bool isAscending = true);
        IList<IDbPlace> GetAll();
        IList<int> GetAllIDs();

        IEnumerable<IDbPlace> EnumerateAllObjects();
        /// <summary>
        /// The same enumeration as the line above, but through an accessor other than the main one.
        /// </summary>
        IEnumerable<IDbPlace> EnumerateAllObjectsUsingNonMainDbAccessor();
        /// <summary>
        /// Paged by a start index and a count.
        /// </summary>
        IList<IDbPlace> GetRangOfPlaces(int startIndex, int count);
        IEnumerable<int> GetPlacesAssociatedWithPerson(int personId);
        bool PersonHasAssociatedPlaces(int personId);
    }
}
