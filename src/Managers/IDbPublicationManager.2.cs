/*
 * Declares publication storage over IDbDataManager: typed Get, InsertObject, SaveObject and
 * RemoveObject, creation, filling from PublicationData and name lookup.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using MyFamily.Shared.Interfaces;
using System;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbPublicationManager : IDbDataManager
    {
		event EventHandler<DataEventArgs> PublicationSaved;
        IPublicationProvider PublicationProvider { get; }

        IDbPublication Get(int id);

        IDbPublication InsertObject(object[] data);

        bool SaveObject(IDbPublication dbDO);

        bool RemoveObject(IDbPublication dbDO);

        IDbPublication CreatePublication();

        IDbPublication InitializeDbPublicationWithPublicationData(IDbPublication dest, PublicationData src);

        int? GetPublicationWithName(string origName);

        IList<IDbPublication> GetAll();

        /// <summary>
        /// Returns an IEnumerator, not an IEnumerable, so callers step through it with MoveNext and
        /// Current rather than foreach.
        /// </summary>
        IEnumerator<IDbPublication> EnumerateAllObjects();
    }
}
