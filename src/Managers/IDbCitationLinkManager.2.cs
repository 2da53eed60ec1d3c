/*
 * Manager contract for source links between a data object and an IDbSource. It covers typed CRUD,
 * adding and removing a source on an object, and link lookups by source and object or by source
 * ID. It also covers associated links for a person or relationship, the fact behind a link, bulk
 * removal over fact IDs, and enumeration.
 */
using VELBELIO.Data.DB;
using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Queries;
using VELBELIO.Data.NextDB.Objects;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.DF.CommandContainers;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbCitationLinkManager : IDbDataManager
    {
        event EventHandler<DataEventArgs> CitationLinkSaved;
        ISourceLinkProvider SourceLinkProvider { get; }

        IDbSourceLink Get(int id);

        IDbSourceLink InsertObject(object[] data);

        bool SaveObject(IDbSourceLink dbDO);

        bool RemoveObject(IDbSourceLink dbDO);

        bool AddSource(IDbDataObject dataObject, IDbSource source);

        /// <summary>
        /// sourceLink is passed by ref, so the callee may replace the caller's variable; isSource
        /// is nullable.
        /// </summary>
        bool AddSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource);

        bool RemoveSource(IDbDataObject dataObject, IDbSource source);

        IDbSourceLink Get(IDbSource source, IDbDataObject dataObject);

        IList<IDbSource> GetSources(IDbDataObject dataObject);

        IDbSourceLink GetSourceLink(IDbSource source, IDbDataObject dataObject);

        IList<IDbSourceLink> GetSourceLinks(int sourceID);

        IList<IDbSourceLink> GetAssociatedSourceLinks(IDbPerson person);

		IList<IDbSourceLink> GetAssociatedSourceLinks(IDbRelationship relationship);

		IDbFact GetAssociatedFact(IDbSourceLink sourceLink);

		int GetAssociatedFactID(IDbSourceLink sourceLink);

		/// <summary>
		/// Fact IDs come as a set of long, while the single lookups use int IDs.
		/// </summary>
		void RemoveSourceForFacts(ISet<long> factIDs, IDbSource source);

		IEnumerable<IDbSourceLink> EnumerateAllObjects();

		IList<IDbSourceLink> GetAll();
		void ProcessUniqueSourceIDs(Action<int> action, string filter, params object[] parameters);
	}
}
