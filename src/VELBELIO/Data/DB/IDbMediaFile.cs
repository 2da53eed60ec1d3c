/*
 * Describes a stored media file: its Guid, PID and file name, caption and description, thumbnail
 * image and file times. It also holds its notes, its media links, and the facts, people, places
 * and sources tied to it. Further members delete a local copy, report a content change and set the
 * creation date to now in UTC.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbMediaFile.</summary>
    public interface IDbMediaFile : IDbDataObject, IComparable
    {
        Guid Guid { get; set; }
        string FileName { get; set; }
        string Caption { get; set; }
        string Description { get; set; }
        string FileDate { get; set; }
        System.Drawing.Image Thumbnail { get; set; }
        DateTime FileModifiedTime { get; set; }
        string PID { get; set; }
        bool IsPrivate { get; set; }
        bool IsValid { get; }
        /// <summary>
        /// FileHash, FileType, IsValid, IsInMediaDirectory and IsFolder have no setter here, so
        /// callers can only read them.
        /// </summary>
        string FileHash { get; }
        Int64 FileType { get; }
        IDbNote CreateNote();
        bool Remove(IDbNote note);
        IList<IDbNote> Notes { get; }
        IList<IDbFact> AssociatedFacts { get; }
        IList<IDbPerson> AssociatedPeople { get; }
        IList<IDbPerson> AllAssociatedPeople { get; }
        IList<IDbPlace> AssociatedPlaces { get; }
        IList<IDbSource> AssociatedSources { get; }
        bool IsInMediaDirectory { get; }
        bool DeleteLocalCopy();
        IList<IDbMediaLink> MediaLinks { get; }
        void MediaFileContentChanged();
        void MediaItemUpdateCreationDateToNowUtc();
        bool IsFolder { get; }
        int ParentID { get; set; }
    }
}
