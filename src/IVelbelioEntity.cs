/*
 * Declares the full database contract. It joins IVelbelioDatabaseCore and IDbManagersProvider and
 * adds transactions, person filtering, change queries, journaling, import and sync control, and
 * logging. It also defines two trigger-named enums.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Sort;
using VELBELIO.Shared;
using VELBELIO.Shared.Logging;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;


// ReSharper disable once CheckNamespace
namespace VELBELIO.Data.NextDB
{
	public interface IVelbelioDatabaseNext : IVelbelioDatabaseCore, IDbManagersProvider
	{
		IDQTransaction BeginTransaction();

		void CleanDatabase();
		bool PersonFilterMatch(IDbPerson person, PersonFilterParameters parameters);
		void ResetFilter();

		void GenerateAllMediaThumbnailsThreaded();

		void InitializePrivitization();

		DateTime GetLatestChange();
		bool HasChanged(DateTime since);
		ICollection<DataChangeEntry> GetChanges(DateTime begin, DateTime end);
		bool ExportXml(string fileName);

		IMediaConsolidator CreateMediaConsolidator();

		void StartJournaling();
		void FinishJournaling();

		void SaveSortedPeople(IEnumerable<PersonID> people, System.ComponentModel.ProgressChangedEventHandler callback, object userState);

		#region Importing
		/// <summary>
		/// Hides the getter-only Importing of IDbManagersProvider by adding a setter.
		/// </summary>
		bool Importing { get; set; }
		bool Syncing { get; set; }
		void CancelImport();
		#endregion

		void CopySyncDbTo(string filename);

		void SaveAllChanges();

		/// <summary>
		/// extendedInfo is optional and defaults to null in both logging calls.
		/// </summary>
		void StartLogging(ILogStream logStream, string extendedInfo = null);
		void StopLogging(string extendedInfo = null);
	}

	/// <summary>
	/// Four options; Current is zero and therefore the default.
	/// </summary>
	public enum TriggerDataOption
	{
		Current,
		Old,
		New,
		Literal
	}

	/// <summary>
	/// Three operations; Update is the default value.
	/// </summary>
	public enum TriggerOperation
	{
		Update,
		Insert,
		Delete
	}
}
