/*
 * Manages notes that hang off other database objects, each note tied to its owner by two link
 * values: the owner's ID and its table's LinkTableID. Creating, listing, counting and
 * first-by-category lookups all key on that pair. Reads go through the shared DbDataManager
 * helpers or the note provider. In a privatized database, every read path returns an empty result
 * for a living person or for a relationship involving one. After the base save handling, saves
 * raise NoteSaved to any subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Spelling;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;

using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbNoteManager : DbDataManager, IDbNoteManager, IExtendedDbNoteManager
    {
        /// <summary>
        /// Provider passed in at construction. It serves as the generic DataProvider for the base
        /// class and also answers note-specific queries such as first-by-category and spell-check
        /// info.
        /// </summary>
        private INoteProvider _noteProvider;

        public DbNoteManager(IVelbelioDatabaseNext nextDB, INoteProvider noteProvider) : base(nextDB)
        {
            _noteProvider = noteProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return NoteProvider; }
        }

        public INoteProvider NoteProvider
        {
            get { return _noteProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Note; }
        }

        /// <summary>
        /// Asks for OnSaved to run when the base class needs it or when anyone is subscribed to
        /// NoteSaved, so a subscriber alone is enough to get save notifications.
        /// </summary>
        protected override bool HaveOnSavedToBeCalled
        {
            get
            {
                return (base.HaveOnSavedToBeCalled || (NoteSaved != null));
            }
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);

            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var save = NoteSaved;

            if (save != null)
            {
                save(this, e);
            }
        }
        /// <summary>
        /// Wraps each raw provider object in a NextDbNote bound to this manager. The private helper
        /// returns the concrete type.
        /// </summary>
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbNote CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbNote(ido, this);
        }

        #region IDbNoteManager Members

        public IDbNote Get(int id)
        {
            return (IDbNote)base.GetDataObject(id);
        }

        public IDbNote InsertObject(object[] data)
        {
            return (IDbNote)base.InsertDataObject(data);
        }

        public bool SaveObject(IDbNote dbDO)
        {
            return base.SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbNote dbDO)
        {
            return base.RemoveDataObject(dbDO);
        }

        public event EventHandler<DataEventArgs> NoteSaved;

        public IDbNote CreateNote(IDbDataObject dataObject)
        {
            // Passes an empty category rather than null.
            return CreateNote(dataObject, "");
        }

        public IDbNote CreateNote(IDbDataObject dataObject, string category)
        {
            // A null owner gives null back instead of an exception, and nothing is inserted.
            if (dataObject == null)
            {
                return null;
            }
            // Gives every column a non-null value: the owner's link pair, the category, two
            // current UTC dates, not private, and empty text and UID.
            IDictionary<string, object> initialValues = new Dictionary<string, object>();

            // Set default values instead of null till next DB  can handle null values.
            initialValues["LinkID"] = dataObject.ID;
            initialValues["LinkTableID"] = dataObject.Table.LinkTableID;
            // A null category is stored as an empty string, so null and "" produce identical
            // notes.
            initialValues["Category"] = category ?? "";
            initialValues["CreateDate"] = DateTimeProvider.Instance.CurrentUTC;
            initialValues["ModifyDate"] = DateTimeProvider.Instance.CurrentUTC;
            initialValues["Private"] = false;
            initialValues["NoteText"] = "";
            initialValues["UID"] = "";

            return InsertNewDataObject<IDbNote>(initialValues);
        }

        /// <summary>
        /// With privatization on, a living person (checked with IsLiving(true)) or a relationship
        /// with a living member returns an empty list without querying. Any other owner is looked
        /// up by its link pair.
        /// </summary>
        public IList<IDbNote> GetNotes(IDbDataObject dataObject)
        {
            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return new List<IDbNote>();
            }
            if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return new List<IDbNote>();
            }
            return GetNotes(dataObject.ID, dataObject.Table.LinkTableID);
        }

        public int GetNotesCount(IDbDataObject dataObject)
        {
            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return 0;
            }
            if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return 0;
            }
            // Applies the same privacy rule as GetNotes, returning 0, then counts rows where both
            // link columns match. The base helper returns the SQL filter text and its parameter
            // values as a tuple, which are handed on separately. The count is narrowed to int.
            Tuple<string, object[]> sqlFilterAndParameters = SqlFilterFromColumnValuesFilter(
                new KeyValuePair<string, object>("LinkID", dataObject.ID),
                new KeyValuePair<string, object>("LinkTableID", dataObject.Table.LinkTableID));
            return (int)GetNumberOfObjectsByFilter(sqlFilterAndParameters.Item1, sqlFilterAndParameters.Item2);
        }

        protected IList<IDbNote> GetNotes(int objId, int linkTableId)
        {
            // Both columns must match. For example, owner ID 7 in a table with LinkTableID 3
            // matches only rows with LinkID 7 and LinkTableID 3, so equal IDs from different
            // tables never mix.
            KeyValuePair<string, object>[] nodeColumnValues = new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("LinkID", objId), new KeyValuePair<string, object>("LinkTableID", linkTableId) };
            return GetAll<IDbNote>(nodeColumnValues);
        }

        public IEnumerable<IDbNote> EnumerateAllObjects()
        {
            // Converts each raw object to a note through Get while the caller iterates, rather
            // than building a full list first.
            return new DbObjectsEnumerable<IDbNote>(DataProvider.EnumerateAllObjects(false), Get<IDbNote>);
        }

        #region IExtendedDbNoteManager

        public void FilterAndProcess(Action<IDbNote> action, string sqlFilter, params object[] parameters)
        {
            // Forwards to the generic base version with the item type fixed to IDbNote.
            FilterAndProcess<IDbNote>(action, sqlFilter, parameters);
        }

        #endregion

        public IList<IDbNote> GetAll()
        {
            return GetAll<IDbNote>();
        }

        public IDbNote GetFirstNoteWithCategory(IDbDataObject dataObject, string category, bool alsoTakeIntoAccountEmptyCategory)
        {
            
            // Hidden owners give null under the privacy rule, as does finding no matching note.
            if (NextDB.IsPrivitized && dataObject is IDbPerson && (dataObject as IDbPerson).IsLiving(true))
            {
                return null;
            }
            if (NextDB.IsPrivitized && dataObject is IDbRelationship && (dataObject as IDbRelationship).IsLivingPersonInRelationship)
            {
                return null;
            }

            IDbNote selNote = null;
            try
            {
                // The provider picks the note from the owner's link pair and the category. The
                // flag says whether notes with an empty category also count.
                IDataObject nextNextDBnoteIdo = NoteProvider.GetFirstNoteWithCategory(
                                                    dataObject.ID, dataObject.Table.LinkTableID,
                                                    category, alsoTakeIntoAccountEmptyCategory);
                if (nextNextDBnoteIdo != null)
                {
                    selNote = Get<IDbNote>(nextNextDBnoteIdo);
                }
            }
            catch (DataObjectProvider.DataIsNotAvailableException)
            {
            }

            return selNote;
        }

        public IList<Tuple<int, string>> GetNoteInfoForSpellCheck()
        {
            // Narrows each provider ID to int, keeps its paired string, and builds a list.
            return NoteProvider.GetNoteInfoForSpellCheck()
                .Select(x => (new Tuple<int, string>((int)x.Item1, x.Item2))).ToList();
        }

        #endregion
    }
}
