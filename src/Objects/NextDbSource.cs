/*
 * Presents a generic data object as a source record through IDbSource and IDbMediaCounter. Text
 * fields are stored as null when empty and read back as empty strings. Two boolean flags share
 * bits of one integer column, and the direct and indirect media counts are packed into another.
 * Notes, tasks, master sources, media, web links, facts and people are fetched, created or removed
 * by casting the manager's NextDB to IDbManagersProvider and calling the matching manager.
 * UpdateCounts applies count changes to each associated fact and person and saves each of them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbSource : NextDbUpdateCreateSyncRecord, IDbSource
    {
        public static NextDbSourceMetaData MetaData = new NextDbSourceMetaData();

        #region Members

        public const string ColumnTitleMasterSourceID = "MasterSourceID";
        public const string ColumnTitlePageNumber = "PageNumber";
        public const string ColumnTitleComment = "Comment";
        public const string ColumnTitleIncludeComment = "IncludeComment";
        public const string ColumnTitleFootnote = "Footnote";
        public const string ColumnTitleAbbreviated = "Abbreviated";
        public const string ColumnTitleMediaLinkedCounts = "MediaLinkedCounts";
        public const string ColumnTitleExternalID = "PID";
        public const string ColumnTitleUID = "UID";

        /// <summary>
        /// Returned as DbDataManager; its NextDB is the starting point for every related-object
        /// call in this class.
        /// </summary>
        private IDbCitationManager _manager;

        public NextDbSource(VELBELIO.Data.DF.DataObjects.IDataObject dataObj, IDbCitationManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        /// <summary>
        /// Returns the database manager for this record.
        /// </summary>
        public override IDbDataManager DbDataManager
        {
            get { return this._manager; }
        }

        #endregion

        #region IDbSource Members

        string IDbSource.PageNumber
        {
            get { return (string)DataObject.Fields[ColumnTitlePageNumber] ?? string.Empty; }
            // Null and empty are both stored as null, and the getter maps null back to empty, so
            // "" and null round-trip as "".
            set { DataObject.Fields[ColumnTitlePageNumber] = string.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbSource.Comment
        {
            // Reads and writes by position 3 through GetData and SetData rather than by a column
            // title; empty input is stored as null.
            get { return GetData<string>(3) ?? string.Empty; }
            set { SetData(3, string.IsNullOrEmpty(value) ? null : value); }
        }

        bool IDbSource.IncludeComment
        {
            
            // IncludeComment is bit 0x1 of the integer column titled "IncludeComment". For
            // example, a stored 9 (0x9) reads as true here and also true for IncludeWebLink.
            get { return ((GetInt32Data(ColumnTitleIncludeComment) & 0x0001) > 0); }
            // Clears bit 0x1 and then sets it if needed, leaving the other bits intact; for
            // example, a stored 9 set to false becomes 8.
            set { int includeComment = GetInt32Data(ColumnTitleIncludeComment); DataObject.Fields[ColumnTitleIncludeComment] = (includeComment & ~0x1) | (value ? 0x1 : 0x0); }
        }

        bool IDbSource.IncludeWebLink
        {
            // IncludeWebLink uses bit 0x8 of the same column; for example, a stored 1 set to true
            // becomes 9.
            get { return ((GetInt32Data(ColumnTitleIncludeComment) & 0x0008) > 0); }
            set { int includeComment = GetInt32Data(ColumnTitleIncludeComment); DataObject.Fields[ColumnTitleIncludeComment] = (includeComment & ~0x8) | (value ? 0x8 : 0x0); }
        }

        string IDbSource.Footnote
        {
            get { return (string)DataObject.Fields[ColumnTitleFootnote] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleFootnote] = string.IsNullOrEmpty(value) ? null : value; }
        }

        string IDbSource.Abbreviated
        {
            get { return (string)DataObject.Fields[ColumnTitleAbbreviated] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleAbbreviated] = string.IsNullOrEmpty(value) ? null : value; }
        }

        IList<IDbNote> IDbSource.Notes
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbNoteManager.GetNotes(this); }
        }

        VELBELIO.Data.DB.IDbNote IDbSource.CreateNote()
        {
            return (_manager.NextDB as IDbManagersProvider).DbNoteManager.CreateNote(this);
        }

        bool IDbSource.Remove(VELBELIO.Data.DB.IDbNote note)
        {
            return (_manager.NextDB as IDbManagersProvider).DbNoteManager.RemoveObject(note);
        }

        IList<IDbTask> IDbSource.Tasks
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbTaskManager.GetTasks(this); }
        }

        VELBELIO.Data.DB.IDbTask IDbSource.CreateTask()
        {
            return (_manager.NextDB as IDbManagersProvider).DbTaskManager.CreateTask(this);
        }

        bool IDbSource.Remove(VELBELIO.Data.DB.IDbTask task)
        {
            return (_manager.NextDB as IDbManagersProvider).DbTaskManager.RemoveObject(task);
        }

        string IDbSource.PID
        {
            get { return (string)DataObject.Fields[ColumnTitleExternalID] ?? string.Empty; }
            set { DataObject.Fields[ColumnTitleExternalID] = string.IsNullOrEmpty(value) ? null : value; }
        }

        VELBELIO.Data.DB.IDbMasterSource IDbSource.CreateMasterSource()
        {
            // Creates the master source, stores its ID in this record, and calls Save so that this
            // record is persisted immediately before the new master source is returned.
            IDbMasterSource masterSource = (_manager.NextDB as IDbManagersProvider).DbMasterSourceManager.CreateMasterSource();
            DataObject.Fields[ColumnTitleMasterSourceID] = masterSource.ID;
            Save();
            return masterSource;
        }

        VELBELIO.Data.DB.IDbMasterSource IDbSource.MasterSource
        {
            // A null field is passed to Get as ID 0.
            get { return (_manager.NextDB as IDbManagersProvider).DbMasterSourceManager.Get(this.GetNInt32Data(ColumnTitleMasterSourceID) ?? 0); }
            // A null value clears the field. Any other value is cast to IDbDataObject to read its
            // ID, and that cast throws if the object does not implement the interface.
            set { DataObject.Fields[ColumnTitleMasterSourceID] = (value != null ? ((VELBELIO.Data.DB.IDbDataObject)value).ID : (int?)null); }
        }

        int IDbSource.MasterSourceID
        {
            get { return this.GetNInt32Data(ColumnTitleMasterSourceID) ?? 0; }
            // Zero is stored as null and null reads back as 0, so 0 and "no master source" are the
            // same thing in both directions.
            set { DataObject.Fields[ColumnTitleMasterSourceID] = value != 0 ? value : (int?)null; }
        }

        IList<IDbFact> IDbSource.AssociatedFacts
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbFactManager.GetAssociatedFacts(this); }
        }

        IList<IDbPerson> IDbSource.AssociatedPeople
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbPersonManager.GetAssociatedPeople(this); }
        }

        IList<IDbPerson> IDbSource.AllAssociatedPeople
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbPersonManager.GetAllAssociatedPeople(this); }
        }

        bool IDbSource.Remove(IDbMasterSource masterSource)
        {
            // Ignores the argument and simply clears the link field; it always returns true and
            // does not save.
            DataObject.Fields[ColumnTitleMasterSourceID] = null;
            return true;
        }

        IDbMediaFile IDbSource.CreateMediaFile()
        {
            return (_manager.NextDB as IDbManagersProvider).DbMediaFileManager.CreateMediaFile(this, -1);
        }

        bool IDbSource.AddMediaFile(IDbMediaFile mediaFile)
        {
            return (_manager.NextDB as IDbManagersProvider).DbMediaLinkManager.AddMediaFile(this, mediaFile, -1);
        }

        void IDbSource.Remove(IDbMediaFile mediaFile)
        {
            (_manager.NextDB as IDbManagersProvider).DbMediaLinkManager.RemoveMediaFile(this, mediaFile);
        }

        IList<long> IDbSource.MediaFilesIds(bool includePrivate)
        {
            return (_manager.NextDB as IDbManagersProvider).DbMediaFileManager.GetMediaFilesIds(this, includePrivate);
        }

        IList<IDbMediaFile> IDbSource.MediaFiles
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbMediaFileManager.GetMediaFiles(this); }
        }
        
        IDbMediaLink IDbSource.GetMediaLink(int mediaId)
        {
            return (_manager.NextDB as IDbManagersProvider).DbMediaLinkManager.GetMediaLink(mediaId, this);
        }

        /// <summary>
        /// Updates the media linked count and the source count for all facts and people
        /// associated with this source.
        /// </summary>
        /// <param name="sourceAmount">The total number of new links that need to be created.  This
        /// amount will be added to the linked sourcecount.</param>
        /// <param name="mediaAmount">The total number of new media links need to be created.  This
        /// amount will be added to the linked mediacount.</param>
        public void UpdateCounts(int sourceAmount, int mediaAmount)
        {
            // Each associated fact gains sourceAmount in SourceCount and mediaAmount in
            // MediaIndirectlyLinkedCount and is then saved; negative amounts lower the counts.
            // Each fact must implement IDbSourceCounter and IDbMediaCounter, or the casts throw.
            // This record itself is not changed.
            foreach (IDbFact objFact in ((IDbSource)this).AssociatedFacts) {
                UpdateCount((IDbSourceCounter)objFact, sourceAmount);
                UpdateCount((IDbMediaCounter)objFact, mediaAmount);
                objFact.Save();
            }

            // People come from AllAssociatedPeople rather than AssociatedPeople, and each one is
            // updated and saved in the same way as the facts.
            foreach (IDbPerson objPerson in ((IDbSource)this).AllAssociatedPeople) {
                UpdateCount((IDbSourceCounter)objPerson, sourceAmount);
                UpdateCount((IDbMediaCounter)objPerson, mediaAmount);
                objPerson.Save();
            }
        }

        /// <summary>
        /// The overload is chosen by the interface cast at the call site: this one adjusts
        /// SourceCount, and the next adjusts MediaIndirectlyLinkedCount.
        /// </summary>
        private void UpdateCount(IDbSourceCounter counter, int amount)
        {
            counter.SourceCount += amount;
        }

        private void UpdateCount(IDbMediaCounter counter, int amount)
        {
            counter.MediaIndirectlyLinkedCount += amount;
        }
        
        IList<IDbSourceLink> IDbSource.SourceLinks
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbCitationLinkManager.GetSourceLinks(this.ID); }
        }

        bool IDbSource.HasSourceLinks
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbCitationLinkManager.HasSourceLinks(this.ID); }
        }

        IList<VELBELIO.Data.DB.IDbWebLink> VELBELIO.Data.DB.IDbSource.WebLinks
        {
            get { return (_manager.NextDB as IDbManagersProvider).DbWebLinkManager.GetWebLinks(this); }
        }

        VELBELIO.Data.DB.IDbWebLink VELBELIO.Data.DB.IDbSource.CreateWebLink()
        {
            return (_manager.NextDB as IDbManagersProvider).DbWebLinkManager.CreateWebLink(this);
        }

        bool VELBELIO.Data.DB.IDbSource.Remove(VELBELIO.Data.DB.IDbWebLink webLink)
        {
            return (_manager.NextDB as IDbManagersProvider).DbWebLinkManager.RemoveObject(webLink);
        }

        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            IDbSource objSource = obj as IDbSource;

            if (objSource != null) return this.ToString().CompareTo(objSource.ToString());

            StringBuilder sbError = new StringBuilder();

            sbError.AppendFormat("Object is not a(n) {0}", this.GetType().Name);

            throw new ArgumentException(sbError.ToString());
        }

        #endregion

        #region IDbMediaCounter Members

        IList<IDbMediaCounter> IDbMediaCounter.UpLinkedMediaCounterObjects
        {
            get
            {
                IList<IDbMediaCounter> list = new List<IDbMediaCounter>();
                // Builds a new list on each read. The IDbMediaCounter loop variable casts every
                // associated fact, so a fact that does not implement it throws an
                // InvalidCastException.
                foreach (IDbMediaCounter counter in ((IDbSource)this).AssociatedFacts) {
                    list.Add(counter);
                }
                return list;
            }
        }

        int IDbMediaCounter.MediaDirectlyLinkedCount
        {
            // The low 16 bits hold the direct count and bits 16 to 30 hold the indirect count. For
            // example, a stored 0x00030005 gives 5 direct, 3 indirect and a MediaLinkedCount of 8.
            get { return GetInt32Data(ColumnTitleMediaLinkedCounts) & 0xFFFF; }
            // Keeps the indirect bits and writes only the low 16 bits of the value; for example,
            // setting 0x10005 stores 5, and setting -1 stores 65535.
            set { DataObject.Fields[ColumnTitleMediaLinkedCounts] = (0x7FFF0000 & GetInt32Data(ColumnTitleMediaLinkedCounts)) | (value & 0xFFFF); }
        }

        int IDbMediaCounter.MediaIndirectlyLinkedCount
        {
            // Masking with 0x7FFF0000 drops bit 31, so the result ranges from 0 to 32767.
            get { return (GetInt32Data(ColumnTitleMediaLinkedCounts) & 0x7FFF0000) >> 16; }
            // Keeps the direct count and stores only the low 15 bits of the value, shifted up by
            // 16; for example, setting 32768 stores 0.
            set { DataObject.Fields[ColumnTitleMediaLinkedCounts] = (0xFFFF & GetInt32Data(ColumnTitleMediaLinkedCounts)) | ((value & 0x7FFF) << 16); }
        }

        int IDbMediaCounter.MediaLinkedCount
        {
            // The sum of the two packed counts; HasLinkedMedia below is true only when this sum is
            // positive.
            get { return ((IDbMediaCounter)this).MediaDirectlyLinkedCount + ((IDbMediaCounter)this).MediaIndirectlyLinkedCount; }
        }

        bool IDbMediaCounter.HasLinkedMedia
        {
            get { return ((IDbMediaCounter)this).MediaLinkedCount > 0; }
        }

        #endregion
    }
}
