/*
 * Presents a stored citation source row as IDbSource and IDbMediaCounter. Plain fields read and
 * write DataObject columns directly. Related notes, tasks, master sources, facts, people, media
 * and web links come from the managers reached by casting _manager.NextDB to IDbManagersProvider,
 * so that object must implement the interface. The IncludeComment column packs two boolean flags
 * as bits. The MediaLinkedCounts column packs the direct and indirect media counts into its low 16
 * and upper 15 bits. UpdateCounts pushes source and media count changes out to every associated
 * fact and person and saves each one.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Shared;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Query;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    #region NextDbSource

    public sealed class NextDbSource : NextDbRecord, IDbSource, IDbMediaCounter
    {
        /// <summary>
        /// Column keys into DataObject. ColumnTitleExternalID names the "PID" column, which the PID
        /// property uses.
        /// </summary>
        public const string ColumnTitleMasterSourceID = "MasterSourceID",
                            ColumnTitlePageNumber = "PageNumber",
                            ColumnTitleComment = "Comment",
                            ColumnTitleIncludeComment = "IncludeComment",
                            ColumnTitleFootnote = "Footnote",
                            ColumnTitleAbbreviated = "Abbreviated",
                            ColumnTitleMediaLinkedCounts = "MediaLinkedCounts",
                            ColumnTitleExternalID = "PID",
                            ColumnTitleCreateDate = "CreateDate",
                            ColumnTitleUpdateDate = "UpdateDate",
                            ColumnTitleUID = "UID";

        public static NextDbSourceMetaData MetaData = new NextDbSourceMetaData();

        /// <summary>
        /// The citation manager from the constructor. It is returned as DbDataManager, and its
        /// NextDB is the only route to the other managers used below.
        /// </summary>
        private VELBELIO.Data.NextDB.Managers.IDbCitationManager _manager;

        public NextDbSource(IDataObject dataObj,
                            VELBELIO.Data.NextDB.Managers.IDbCitationManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override VELBELIO.Data.NextDB.Managers.IDbDataManager DbDataManager
        {
            get
            {
                return _manager;
            }
        }

        string IDbSource.PageNumber
        {
            get
            {
                return (string)DataObject[ColumnTitlePageNumber] ?? string.Empty;
            }
            set
            {
                // An empty value is stored as null, so "" and a missing value are kept alike and
                // both read back as "".
                DataObject[ColumnTitlePageNumber] = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        string IDbSource.Comment
        {
            get
            {
                // Reads and writes by column position 3 through GetData/SetData, not by
                // ColumnTitleComment. Empty and null are handled as in PageNumber.
                return GetData<string>(3) ?? string.Empty;
            }
            set
            {
                SetData(3, string.IsNullOrEmpty(value) ? null : value);
            }
        }

        bool IDbSource.IncludeComment
        {
            get
            {
                // Bit 0x1 of the IncludeComment column holds this flag.
                return (GetInt32Data(ColumnTitleIncludeComment) & 0x1) > 0;
            }
            set
            {
                int comment = GetInt32Data(ColumnTitleIncludeComment);
                // Clears bit 0x1 and then sets it from value, leaving the other bits alone; with
                // 0x9 stored, setting false gives (0x9 & ~0x1) | 0 = 0x8.
                DataObject[ColumnTitleIncludeComment] = (comment & ~0x1) | (value ? 0x1 : 0);
            }
        }

        bool IDbSource.IncludeWebLink
        {
            get
            {
                // Bit 0x8 of the same IncludeComment column holds this flag, so both flags share
                // one stored integer.
                return (GetInt32Data(ColumnTitleIncludeComment) & 0x8) > 0;
            }
            set
            {
                int comment = GetInt32Data(ColumnTitleIncludeComment);
                // Only bit 0x8 changes; with 0x1 stored, setting true gives 0x1 | 0x8 = 0x9,
                // keeping IncludeComment set.
                DataObject[ColumnTitleIncludeComment] = (comment & ~0x8) | (value ? 0x8 : 0);
            }
        }

        string IDbSource.Footnote
        {
            get
            {
                return (string)DataObject[ColumnTitleFootnote] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleFootnote] = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        string IDbSource.Abbreviated
        {
            get
            {
                return (string)DataObject[ColumnTitleAbbreviated] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleAbbreviated] = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        IList<IDbNote> IDbSource.Notes
        {
            get
            {
                // Asks the note manager on every read; nothing is cached on this object.
                return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.GetNotes(this);
            }
        }

        IDbNote IDbSource.CreateNote()
        {
            return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.CreateNote(this);
        }

        bool IDbSource.Remove(IDbNote note)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbNoteManager.RemoveObject(note);
        }

        IList<IDbTask> IDbSource.Tasks
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbTaskManager.GetTasks(this);
            }
        }

        IDbTask IDbSource.CreateTask()
        {
            return ((IDbManagersProvider)_manager.NextDB).DbTaskManager.CreateTask(this);
        }

        bool IDbSource.Remove(IDbTask task)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbTaskManager.RemoveObject(task);
        }

        string IDbSource.PID
        {
            get
            {
                return (string)DataObject[ColumnTitleExternalID] ?? string.Empty;
            }
            set
            {
                DataObject[ColumnTitleExternalID] = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// The master source is created first so its ID exists before it is stored. This record is
        /// then saved at once, whereas the MasterSource and MasterSourceID setters only change the
        /// column.
        /// </summary>
        IDbMasterSource IDbSource.CreateMasterSource()
        {
            var masterSource = ((IDbManagersProvider)_manager.NextDB).DbMasterSourceManager.CreateMasterSource();
            DataObject[ColumnTitleMasterSourceID] = masterSource.ID;
            Save();
            return masterSource;
        }

        IDbMasterSource IDbSource.MasterSource
        {
            get
            {
                // A null MasterSourceID column is passed to Get as 0.
                return ((IDbManagersProvider)_manager.NextDB).DbMasterSourceManager.Get(
                    GetNInt32Data(ColumnTitleMasterSourceID) ?? 0);
            }
            set
            {
                // Assigning null clears the column to null instead of storing an ID.
                DataObject[ColumnTitleMasterSourceID] = value != null ? value.ID : (int?)null;
            }
        }

        int IDbSource.MasterSourceID
        {
            get
            {
                return GetNInt32Data(ColumnTitleMasterSourceID) ?? 0;
            }
            set
            {
                // 0 is stored as null and the getter reads null as 0, so 0 round-trips as "no
                // master source".
                DataObject[ColumnTitleMasterSourceID] = value != 0 ? value : (int?)null;
            }
        }

        IList<IDbFact> IDbSource.AssociatedFacts
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbFactManager.GetAssociatedFacts(this);
            }
        }

        IList<IDbPerson> IDbSource.AssociatedPeople
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbPersonManager.GetAssociatedPeople(this);
            }
        }

        IList<IDbPerson> IDbSource.AllAssociatedPeople
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbPersonManager.GetAllAssociatedPeople(this);
            }
        }

        /// <summary>
        /// Clears the master source column whatever argument is passed, does not save, and always
        /// returns true.
        /// </summary>
        bool IDbSource.Remove(IDbMasterSource masterSource)
        {
            DataObject[ColumnTitleMasterSourceID] = null;
            return true;
        }

        IDbMediaFile IDbSource.CreateMediaFile()
        {
            return ((IDbManagersProvider)_manager.NextDB).DbMediaFileManager.CreateMediaFile(this, -1);
        }

        bool IDbSource.AddMediaFile(IDbMediaFile mediaFile)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.AddMediaFile(this, mediaFile, -1);
        }

        void IDbSource.Remove(IDbMediaFile mediaFile)
        {
            ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
        }

        IList<long> IDbSource.MediaFilesIds(bool includePrivate)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
        }

        IList<IDbMediaFile> IDbSource.MediaFiles
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbMediaFileManager.GetMediaFiles(this);
            }
        }

        IDbMediaLink IDbSource.GetMediaLink(int mediaId)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbMediaLinkManager.GetMediaLink(mediaId, this);
        }

        /// <summary>
        /// Adds sourceAmount to SourceCount and mediaAmount to MediaIndirectlyLinkedCount on each
        /// associated fact and on each of AllAssociatedPeople, then saves each one. A negative
        /// amount subtracts. Each fact and person must implement both IDbSourceCounter and
        /// IDbMediaCounter, or the casts throw InvalidCastException.
        /// </summary>
        public void UpdateCounts(int sourceAmount, int mediaAmount)
        {
            foreach (IDbFact fact in ((IDbSource)this).AssociatedFacts)
            {
                UpdateCount((IDbSourceCounter)fact, sourceAmount);
                UpdateCount((IDbMediaCounter)fact, mediaAmount);
                fact.Save();
            }
            // Uses AllAssociatedPeople, not AssociatedPeople, so people are reached through the
            // all-associated query.
            foreach (IDbPerson person in ((IDbSource)this).AllAssociatedPeople)
            {
                UpdateCount((IDbSourceCounter)person, sourceAmount);
                UpdateCount((IDbMediaCounter)person, mediaAmount);
                person.Save();
            }
        }

        /// <summary>
        /// The overload is chosen by the static type of the cast at the call site; this one changes
        /// SourceCount only.
        /// </summary>
        private void UpdateCount(IDbSourceCounter counter, int amount)
        {
            counter.SourceCount += amount;
        }

        /// <summary>
        /// Changes only the indirect media count; the directly linked count is never touched by
        /// UpdateCounts.
        /// </summary>
        private void UpdateCount(IDbMediaCounter counter, int amount)
        {
            counter.MediaIndirectlyLinkedCount += amount;
        }

        IList<IDbSourceLink> IDbSource.SourceLinks
        {
            get
            {
                // Looks links up by this record's ID instead of passing the object itself.
                return ((IDbManagersProvider)_manager.NextDB).DbCitationLinkManager.GetSourceLinks(ID);
            }
        }

        IList<IDbWebLink> IDbSource.WebLinks
        {
            get
            {
                return ((IDbManagersProvider)_manager.NextDB).DbWebLinkManager.GetWebLinks(this);
            }
        }

        IDbWebLink IDbSource.CreateWebLink()
        {
            return ((IDbManagersProvider)_manager.NextDB).DbWebLinkManager.CreateWebLink(this);
        }

        bool IDbSource.Remove(IDbWebLink webLink)
        {
            return ((IDbManagersProvider)_manager.NextDB).DbWebLinkManager.RemoveObject(webLink);
        }

        /// <summary>
        /// Orders by ToString text; a null argument or one that is not an IDbSource raises
        /// ArgumentException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            var source = obj as IDbSource;
            if (source != null)
            {
                return ToString().CompareTo(source.ToString());
            }
            var sb = new StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }

        public override DateTime CreateDate
        {
            get
            {
                return (DateTime)DataObject[ColumnTitleCreateDate];
            }
            set
            {
                DataObject[ColumnTitleCreateDate] = value;
            }
        }

        public override DateTime UpdateDate
        {
            get
            {
                return (DateTime)DataObject[ColumnTitleUpdateDate];
            }
            set
            {
                DataObject[ColumnTitleUpdateDate] = value;
            }
        }

        /// <summary>
        /// Builds a new list on each read from AssociatedFacts, casting each fact to
        /// IDbMediaCounter, so any fact without that interface makes the read throw.
        /// </summary>
        IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
        {
            get
            {
                IList<IDbMediaCounter> counters = new List<IDbMediaCounter>();
                foreach (IDbFact fact in ((IDbSource)this).AssociatedFacts)
                {
                    counters.Add((IDbMediaCounter)fact);
                }
                return counters;
            }
        }

        int IDbMediaCounter.MediaDirectlyLinkedCount
        {
            get
            {
                // The low 16 bits of MediaLinkedCounts hold the direct count, 0 to 65535.
                return GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x0000FFFF;
            }
            set
            {
                // Keeps bits 16 to 30 (the indirect count) and replaces the low 16 bits with value
                // masked to 16 bits. Larger values wrap: 70000 is stored as 70000 & 0xFFFF = 4464.
                DataObject[ColumnTitleMediaLinkedCounts] =
                    ((GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x7FFF0000) |
                     (value & 0x0000FFFF));
            }
        }

        int IDbMediaCounter.MediaIndirectlyLinkedCount
        {
            get
            {
                // Bits 16 to 30 shifted down. Bit 31 is masked off, so the result stays between 0
                // and 32767.
                return (GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x7FFF0000) >> 16;
            }
            set
            {
                // value is cut to 15 bits before shifting. With 0x00030005 stored (indirect 3,
                // direct 5), setting 4 gives 0x00040005. Setting 32768 stores 0, and -1 stores
                // 32767.
                DataObject[ColumnTitleMediaLinkedCounts] =
                    ((GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x0000FFFF) |
                     ((value & 0x00007FFF) << 16));
            }
        }

        int IDbMediaCounter.MediaLinkedCount
        {
            get
            {
                // The total is derived from the two packed fields and has no column of its own.
                return ((IDbMediaCounter)this).MediaDirectlyLinkedCount + ((IDbMediaCounter)this).MediaIndirectlyLinkedCount;
            }
        }

        bool IDbMediaCounter.HasLinkedMedia
        {
            get
            {
                return ((IDbMediaCounter)this).MediaLinkedCount > 0;
            }
        }
    }

    #endregion
}
