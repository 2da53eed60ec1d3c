/*
 * Describes a stored source: page number, comment, and footnote and abbreviated text, with flags
 * for including the comment and the web link. It points at one master source, held as an object
 * and as MasterSourceID, and holds notes, tasks, web links, media files and its source links, with
 * create, add and remove members.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbSource.</summary>
    public interface IDbSource : IDbDataObject, IDbMediaCounter, IComparable, IDbSyncVersion
    {
        string PageNumber { get; set; }
        string Comment { get; set; }
        bool IncludeComment { get; set; }
        bool IncludeWebLink { get; set; }
        string Footnote { get; set; }
        string Abbreviated { get; set; }
        IList<IDbNote> Notes { get; }
        IDbNote CreateNote();
        bool Remove(IDbNote note);
        IList<IDbTask> Tasks { get; }
        IDbTask CreateTask();
        bool Remove(IDbTask task);
        string PID { get; set; }
        IDbMasterSource CreateMasterSource();
        IDbMasterSource MasterSource { get; set; }
        int MasterSourceID { get; set; }
        IList<IDbFact> AssociatedFacts { get; }
        IList<IDbPerson> AssociatedPeople { get; }
        IList<IDbPerson> AllAssociatedPeople { get; }
        /// <summary>
        /// Remove also has an IDbMasterSource overload, beside those for notes, tasks, media files
        /// and web links.
        /// </summary>
        bool Remove(IDbMasterSource masterSource);
        IDbMediaFile CreateMediaFile();
        bool AddMediaFile(IDbMediaFile mediaFile);
        void Remove(IDbMediaFile mediaFile);
        IList<long> MediaFilesIds(bool includePrivate);
        IList<IDbMediaFile> MediaFiles { get; }
        IDbMediaLink GetMediaLink(int mediaId);
        IList<IDbSourceLink> SourceLinks { get; }
        bool HasSourceLinks { get; }
        IList<IDbWebLink> WebLinks { get; }
        IDbWebLink CreateWebLink();
        bool Remove(IDbWebLink webLink);
        DateTime UpdateDate { get; set; }
    }
}
