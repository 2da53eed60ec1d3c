/*
 * Describes a stored fact: its type and place, each held as an object and as an integer ID; its
 * date, text and status as strings; and its notes, sources and media files, with members to
 * create, add and remove them. Inherited interfaces give it a LinkId and TableId pair, media and
 * source counters and a sync version.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbFact.</summary>
    public interface IDbFact : IDbDataObject, IDbLinkObject, IDbMediaCounter, IDbSourceCounter, IComparable, IDbSyncVersion
    {
        int FactTypeId { get; set; }
        IDbFactType FactType { get; set; }
        bool IsPreferred { get; set; }
        string Date { get; set; }
        IDbPlace Place { get; set; }
        int PlaceID { get; set; }
        string Text { get; set; }
        bool Private { get; set; }
        string Status { get; set; }
        IDbMediaFile CreateMediaFile();
        bool AddMediaFile(IDbMediaFile mediaFile);
        void Remove(IDbMediaFile mediaFile);
        void Attach(IDbDataObject dataObject);
        /// <summary>
        /// includePrivate decides whether private media files are in the result; the IDs are long
        /// here, but GetMediaLink takes an int.
        /// </summary>
        IList<long> MediaFilesIds(bool includePrivate);
        IList<IDbMediaFile> MediaFiles { get; }
        IDbMediaLink GetMediaLink(int mediaId);
        IList<IDbNote> Notes { get; }
        IDbNote CreateNote();
        bool AddPlace(IDbPlace place);
        bool Remove(IDbNote note);
        IList<IDbSource> Sources { get; }
        IDbSourceLink GetSourceLink(IDbSource source);
        bool AddSource(IDbSource source);
        IDbSource CreateSource();
        bool Remove(IDbSource source);
        IList<IDbRelationship> AssociatedRelationships { get; }
        IList<IDbPerson> AssociatedPeople { get; }
        IList<IDbPlace> AssociatedPlaces { get; }
        DateTime UpdateDate { get; set; }
    }
}
