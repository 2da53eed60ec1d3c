/*
 * Declares the contract for notes attached to data objects. It covers lookup, raw insert, save and
 * remove, creation with or without a category, per-object listing and counting, filtered
 * processing, and lookup of a first note by category. NoteSaved reports saves.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Providers;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	public interface IDbNoteManager : IDbDataManager
	{
		event EventHandler<DataEventArgs> NoteSaved;
		INoteProvider NoteProvider { get; }
		IDbNote Get(int id);
		IDbNote InsertObject(object[] data);
		bool SaveObject(IDbNote dbDO);
		bool RemoveObject(IDbNote dbDO);
		IDbNote CreateNote(IDbDataObject dataObject);
		IDbNote CreateNote(IDbDataObject dataObject, string category);
		IList<IDbNote> GetNotes(IDbDataObject dataObject);
		/// <summary>
		/// includeEmpty defaults to true.
		/// </summary>
		int GetNotesCount(IDbDataObject dataObject, bool includeEmpty = true);
		IEnumerable<IDbNote> EnumerateAllObjects();
		void FilterAndProcess(Action<IDbNote> action, string sqlFilter, params object[] parameters);
		IList<IDbNote> GetAll();
		/// <summary>
		/// alsoTakeIntoAccountEmptyCategory has no default, so callers must decide whether an empty
		/// category counts.
		/// </summary>
		IDbNote GetFirstNoteWithCategory(IDbDataObject dataObject, string category, bool alsoTakeIntoAccountEmptyCategory);
	}
}
