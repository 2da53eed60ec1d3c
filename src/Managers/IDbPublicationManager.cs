/*
 * Declares the publication data manager. It covers creation, lookup, saving and removal, filling a
 * publication from PublicationData, lookup by name and listing, with a provider and a save event.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared.Interfaces;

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
        /// <summary>
        /// Takes the object to fill and returns an IDbPublication, so callers can use the result
        /// directly.
        /// </summary>
        IDbPublication InitializeDbPublicationWithPublicationData(IDbPublication dest, PublicationData src);
        /// <summary>
        /// Returns a nullable int, so a name with no match can give null.
        /// </summary>
        int? GetPublicationWithName(string origName);

        IList<IDbPublication> GetAll();
        /// <summary>
        /// Enumeration here returns an IEnumerator rather than an IEnumerable.
        /// </summary>
        IEnumerator<IDbPublication> EnumerateAllObjects();
    }
}
