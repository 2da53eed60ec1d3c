using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Interface SourceData database manager</summary>
  public interface IDbCitationLinkManager : IDbDataManager
	{
		/// <summary>
		/// Raised when a citation link is saved, alongside the inherited Saved event.
		/// </summary>
		event EventHandler<DataEventArgs> CitationLinkSaved;
		ISourceLinkProvider SourceLinkProvider { get; }

		/// <summary>Gets a source data.</summary>
		/// <param name="id">SourceData ID</param>
		/// <returns>Data object if it has been found, otherwise <c>null</c></returns>
		IDbSourceLink Get(int id);

		/// <summary>Adds a source data into the manager.</summary>
		/// <param name="data">Object data</param>
		/// <returns>New data object instance if succeded, otherwise </returns>
		IDbSourceLink InsertObject(object[] data);

		/// <summary>Saves a source data.</summary>
		/// <param name="dbDO">Data object to be saved</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool SaveObject(IDbSourceLink dbDO);

		/// <summary>Removes a source data from the manager.</summary>
		/// <param name="dbDO">Data object to be removed</param>
		/// <returns><c>True</c> if succeded, otherwise <c>false</c></returns>
		bool RemoveObject(IDbSourceLink dbDO);

		/// <summary>Add source object into owner object.</summary>
		/// <param name="dataObject">VELBELIO data object which can has sources</param>
	  /// <param name="source">Source to add into owner</param>
	  bool AddSource(IDbDataObject dataObject, IDbSource source);

		/// <summary>Add source object into owner object.</summary>
		/// <param name="dataObject">VELBELIO data object which can has sources</param>
		/// <param name="source">Source to add into owner</param>
		/// <param name="sourceLink">This is the SourceLink object which can be alreadt existin to use or returned if created</param>
		/// <param name="isSource">Whether or not to set IsSource property</param>
		/// <returns>true if the operation was successful</returns>
		bool AddSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource);

		/// <summary>
		/// Add source object into owner object.
		/// </summary>
		/// <param name="dataObject">VELBELIO data object which can has sources</param>
		/// <param name="source">Source to add into owner</param>
		bool RemoveSource(IDbDataObject dataObject, IDbSource source);

		/// <summary>
		/// Same argument order as GetSourceLink: source first, then the owning object.
		/// </summary>
		IDbSourceLink Get(IDbSource source, IDbDataObject dataObject);

		IList<IDbSource> GetSources(IDbDataObject dataObject);

		IDbSourceLink GetSourceLink(IDbSource source, IDbDataObject dataObject);

    /// <summary>
    /// Takes a raw source id rather than an IDbSource, for callers holding only the id.
    /// </summary>
    IList<IDbSourceLink> GetSourceLinks(int sourceID);
		
		/// <summary>
		/// Yes/no form of GetSourceLinks for the same source id.
		/// </summary>
		bool HasSourceLinks(int sourceID);

    /// <summary>
    /// Overloads for the two owner types, person and relationship.
    /// </summary>
    IList<IDbSourceLink> GetAssociatedSourceLinks(IDbPerson person);

    IList<IDbSourceLink> GetAssociatedSourceLinks(IDbRelationship relationship);

    /// <summary>
    /// One fact lookup returns the object, GetAssociatedFactID only its int id.
    /// </summary>
    IDbFact GetAssociatedFact(IDbSourceLink sourceLink);

    int GetAssociatedFactID(IDbSourceLink sourceLink);

		/// <summary>
		/// Removes sources from facts in transacted mode
		/// </summary>
		/// <param name="factIDs">Ids of Facts</param>
		/// <param name="source">Source being removed</param>
		void RemoveSourceForFacts(ISet<long> factIDs, IDbSource source);

		/// <summary>
		/// Gets all data objects found from manager.
		/// </summary>
		/// <returns>List of data objects</returns>
		IEnumerable<IDbSourceLink> EnumerateAllObjects();

		IList<IDbSourceLink> GetAll();

		/// <summary>
		/// filter is SQL text with parameters supplied separately; pass values through parameters
		/// rather than building them into the string.
		/// </summary>
		void ProcessUniqueSourceIDs(Action<int> action, string filter, params object[] parameters);
	}
}
