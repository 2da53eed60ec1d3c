using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using System;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Manager for notes attached to data objects.
    /// </summary>
    public interface IDbNoteManager : IDbDataManager
    {
		/// <summary>
		/// Raised in addition to the save events inherited from the base contract.
		/// </summary>
		event EventHandler<DataEventArgs> NoteSaved;
        INoteProvider NoteProvider { get; }

        IDbNote Get(int id);

        IDbNote InsertObject(object[] data);

        bool SaveObject(IDbNote dbDO);

        bool RemoveObject(IDbNote dbDO);

        /// <summary>
        /// Creates a note attached to dataObject with no category given.
        /// </summary>
        IDbNote CreateNote(IDbDataObject dataObject);

        /// <summary>
        /// Creates a note attached to dataObject with the given category.
        /// </summary>
        IDbNote CreateNote(IDbDataObject dataObject, string category);

        IList<IDbNote> GetNotes(IDbDataObject dataObject);

        /// <summary>
        /// Counts the notes linked to dataObject without loading them.
        /// </summary>
        int GetNotesCount(IDbDataObject dataObject);

        /// <summary>
        /// Yields notes one at a time instead of loading them all.
        /// </summary>
        IEnumerable<IDbNote> EnumerateAllObjects();

        /// <summary>
        /// Filters database table by sql filter, and executes the action on the filtered notes.
        /// </summary>
        /// <param name="action">The action that will be executed on the notes</param>
        /// <param name="sqlFilter">string representing an sql filter on this database table</param>
        /// <param name="parameters">parameters to select filter string, if any</param>
        void FilterAndProcess(Action<IDbNote> action, string sqlFilter, params object[] parameters);

        /// <summary>
        /// Use with caution this loads all the IDbNote in memory.
        /// </summary>
        /// <returns></returns>
        IList<IDbNote> GetAll();


        /// <summary>
        /// Returns the first note with the category given. NOTE: that it will interpret the ids as being excluded list.
        /// </summary>
        /// <param name="dataObject">linked object</param>
        /// <param name="categoryId"> the category ID to search for</param>
        /// <param name="alsoTakeIntoAccountEmptyCategory"> If true it will also return any note with an empty string category</param>
        /// <returns></returns>
        IDbNote GetFirstNoteWithCategory(IDbDataObject dataObject, string category, bool alsoTakeIntoAccountEmptyCategory);

    }
}
