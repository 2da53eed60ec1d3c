/*
 * Manages note records through the shared DbDataManager machinery, pointing it at the injected
 * note provider, the note metadata and a NextDbNote wrapper factory. A note is tied to its owner
 * by the owner's ID plus its table's LinkTableID, and that pair is the key for creating, listing,
 * counting and looking up notes by category. When NextDB.IsPrivitized is set, reads for a living
 * person, or for a relationship that involves a living person, return an empty list, zero or null
 * without querying. Save notifications pass from the base OnSaved to the NoteSaved event. A
 * DataIsNotAvailableException from the provider goes to HandleException, and the caller gets a
 * null or empty fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using IEnumerable = System.Collections.IEnumerable;

namespace VELBELIO.Data.NextDB.Managers
{

    /// <summary>
    /// Has all methods that specifically deal with notes
    /// </summary>
    public class DbNoteManager : DbDataManager, IDbNoteManager, IExtendedDbNoteManager
    {
        /// <summary>
        /// Set once in the constructor; both NoteProvider and the DataProvider override return it.
        /// </summary>
        private INoteProvider _noteProvider;

        /// <summary>
        /// <see cref="IDbNoteManager.NoteSaved"/>
        /// </summary>
        public event EventHandler<DataEventArgs> NoteSaved;

        /// <summary>
        /// Created in the constructor for this manager type and handed to the base class through
        /// this override.
        /// </summary>
        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }

        /// <summary>
        /// <param name="nextDB">Reference to the NextDB (usually the database provider)</param>
        /// <param name="noteProvider">Data object provider necessary for initialization</param>
        /// <exception cref="ArgumentNullException">The exception will be thrown if noteProvider is null</exception>
        /// </summary>
        public DbNoteManager(IVelbelioDatabaseNext nextDB, INoteProvider noteProvider) 
            : base(nextDB)
        {
            // Assigned before OnProviderSetup is called, so DataProvider already returns this
            // provider at that point.
            _noteProvider = noteProvider;
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbNoteManager>();
            OnProviderSetup(_noteProvider);
        }
        public INoteProvider NoteProvider
        {
            get { return _noteProvider; }
        }

        #region DbDataManager methods overriding
        protected override IDataObjectProvider DataProvider
        {
            get { return NoteProvider; }
        }

        protected override VELBELIO.Data.DB.IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Note; }
        }

        /// <summary>
        /// True when the base class already requires OnSaved or NoteSaved has at least one
        /// subscriber.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled
        {
            get { return base.HaveOnSavedToBeCalled || NoteSaved != null; }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            // The base notification runs first, then NoteSaved subscribers get the same event
            // args; the null-conditional call skips the event when nobody is subscribed.
            base.OnSaved(e);
            NoteSaved?.Invoke(this, e);
        }

        protected override VELBELIO.Data.DB.IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        /// <summary>
        /// Typed factory behind CreateDbDataObject; each call wraps the provider's raw object in a
        /// new NextDbNote bound to this manager.
        /// </summary>
        private NextDbNote CreateDbDataObjectImpl(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return new NextDbNote(ido, this);
        }
        #endregion

        /// <summary>
        /// <see cref="IDbNoteManager.GetNote"/>
        /// </summary>
        public IDbNote Get(int id)
        {
            return (IDbNote)GetDataObject(id);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.InsertObject"/>
        /// </summary>
        public IDbNote InsertObject(object[] data)
        {
            return (IDbNote)InsertDataObject(data);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.SaveObject"/>
        /// </summary>
        public bool SaveObject(IDbNote dbDO)
        {
            return SaveDataObject(dbDO);
        }
        
        /// <summary>
        /// <see cref="IDbNoteManager.RemoveObject"/>
        /// </summary>
        public bool RemoveObject(IDbNote dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.CreateNote(IDbDataObject)"/>
        /// </summary>
        public IDbNote CreateNote(IDbDataObject dataObject)
        {
            // Delegates with an empty category, so both overloads store the same empty string for
            // no category.
            return CreateNote(dataObject, "");
        }

        /// <summary>
        /// <see cref="IDbNoteManager.CreateNote(IDbDataObject, string)"/>
        /// </summary>
        public IDbNote CreateNote(IDbDataObject dataObject, string category)
        {
            // A null owner yields null instead of throwing, so callers must check the result.
            if (dataObject == null)
                return null;
            
            // Builds the new row by column name, linking it by the owner's ID and its table's
            // LinkTableID, the same pair that GetNotes and GetNotesCount filter on.
            IDictionary<string, object> rowFields = new Dictionary<string, object>();
            var now = DateTimeProvider.Instance.CurrentUTC;
            rowFields["LinkID"] = dataObject.ID;
            rowFields["LinkTableID"] = dataObject.Table.LinkTableID;
            // A null category is stored as an empty string.
            rowFields["Category"] = category ?? "";
            // Both dates come from one read of the UTC clock, so a fresh note has equal CreateDate
            // and ModifyDate.
            rowFields["CreateDate"] = now;
            rowFields["ModifyDate"] = now;
            rowFields["Private"] = false;
            rowFields["NoteText"] = "";
            // Stamps the row with NextDB's current sync version.
            rowFields["SyncVersion"] = NextDB.SyncVersionManager.Version;
            rowFields["UID"] = "";

            return InsertNewDataObject<IDbNote>(rowFields);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.GetNotes(IDbDataObject)"/>
        /// </summary>
        public IList<IDbNote> GetNotes(IDbDataObject dataObject)
        {
            // With NextDB.IsPrivitized on, a person for whom IsLiving(true) holds, or a
            // relationship with a living person in it, gets an empty list without touching the
            // provider.
            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return new List<IDbNote>();
        }
            else if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return new List<IDbNote>();
            }

            // Otherwise queries by the owner's ID and LinkTableID through the protected overload.
            return GetNotes(dataObject.ID, dataObject.Table.LinkTableID);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.GetNotesCount(IDbDataObject, bool)"/>
        /// </summary>
        public int GetNotesCount(IDbDataObject dataObject, bool includeEmpty = true)
        {
            // A null owner counts as zero notes; the privacy checks below mirror GetNotes.
            if (dataObject == null)
                return 0;

            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return 0;
            }
            else if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return 0;
            }

            // Item1 holds the SQL text for the two column/value pairs and Item2 the matching
            // parameter values.
            var filter = SqlFilterFromColumnValuesFilter(new KeyValuePair<string, object>("LinkID", dataObject.ID),
                                                         new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID));

            if (!includeEmpty)
            {
                // Appends a literal clause that drops notes whose text is null or empty, and
                // leaves the parameters unchanged; a person with two notes, one of them blank,
                // counts 2 with includeEmpty true and 1 with false.
                filter = new Tuple<string, object[]>(filter.Item1 + " AND NoteText IS NOT NULL AND NoteText <> ''", filter.Item2);
            }

            // The provider's count is cast down to int.
            return (int)GetNumberOfObjectsByFilter(filter.Item1, filter.Item2);
        }
       
        /// <summary>
        /// Shared query that matches notes whose LinkID and LinkTableID equal the given pair; it
        /// runs no privacy check of its own, so callers that need one must do it first.
        /// </summary>
        protected IList<IDbNote> GetNotes(int objId, int linkTableId)
        {
            KeyValuePair<string, object>[] filter = new KeyValuePair<string, object>[] { 
                                                  new KeyValuePair<string, object>("LinkID", objId),
                                                  new KeyValuePair<string, object>("LinkTableID", linkTableId)
                                              };
            return GetAll<IDbNote>(filter);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.EnumerateAllObjects"/>
        /// </summary>
        public IEnumerable<IDbNote> EnumerateAllObjects()
        {
            // Wraps the provider's raw enumeration, with Get<IDbNote> converting each raw object
            // into an IDbNote.
            return new DbObjectsEnumerable<IDbNote>(DataProvider.EnumerateAllObjects(),
                                                    Get<IDbNote>);
        }

        /// <summary>
        /// <see cref="IDbNoteManager.FilterAndProcess(Action{IDbNote}, string, object[])"/>
        /// </summary>
        public void FilterAndProcess(Action<IDbNote> action, string sqlFilter, params object[] parameters)
        {
            FilterAndProcess<IDbNote>(action, sqlFilter, parameters);
        }

        public IList<IDbNote> GetAll()
        {
            return GetAll<IDbNote>();
        }

        /// <summary>
        /// <see cref="IDbNoteManager.GetFirstNoteWithCategory"/>
        /// </summary>
        public IDbNote GetFirstNoteWithCategory(IDbDataObject dataObject, string category, bool alsoTakeIntoAccountEmptyCategory)
        {
            // Same privacy gate as GetNotes, returning null for hidden owners.
            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return null;
            }
            else if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return null;
            }

            IDbNote note = null;
            try
            {

                // The provider picks the first note for this owner and category, and the flag lets
                // it also accept notes with an empty category; only a non-null raw object is
                // turned into an IDbNote.
                IDataObject ido = NoteProvider.GetFirstNoteWithCategory(dataObject.ID, dataObject.Table.LinkTableID, category,
                                                                        alsoTakeIntoAccountEmptyCategory);
                if (ido != null)
                {
                    note = Get<IDbNote>(ido);
                }
            }
            catch (DataIsNotAvailableException ex)
            {
                // The exception goes to HandleException, and note stays null, so the method
                // returns null.
                HandleException(ex);
            }

            return note;
        }

        public IList<Tuple<int, string>> GetNoteInfoForSpellCheck()
        {
            IList<Tuple<int, string>> noteInfo = null;
            try
            {
                // Copies each (id, text) pair from the provider into a new list, casting the id to
                // int.
                noteInfo = NoteProvider.GetNoteInfoForSpellCheck().Select(x => new Tuple<int, string>((int)x.Item1, x.Item2)).ToList();
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
                // On unavailability the caller gets an empty list rather than null.
                noteInfo = new List<Tuple<int, string>>();
            }

            return noteInfo;
        }
    }
}
