/*
 * Describes a stored person: its facts, with one preferred fact per fact type, plus its
 * relationships, child relationships, tasks, notes, web links and media files, with members to
 * create, add or remove each. Read-only properties give the name, sex, and the date, place and
 * fact ID of birth, death and marriage. The name parts are settable. Inherited interfaces add
 * media and source counters and a sync version.
 */
using System;
using System.Collections.Generic;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbPerson.</summary>
    public interface IDbPerson : IDbDataObject, IDbMediaCounter, IDbSourceCounter, IDbSyncVersion
    {
        Guid Guid { get; }
        bool Private { get; set; }
        IList<IDbFact> Facts { get; }
        int FactCount { get; }
        IList<IDbFact> PreferredFacts { get; }
        IList<IDbRelationship> Relationships { get; }
        IList<IDbTask> Tasks { get; }
        IList<IDbNote> Notes { get; }
        /// <summary>
        /// The preferred relationship and preferred child relationship are each reachable as an
        /// object and as an integer ID.
        /// </summary>
        IDbRelationship PreferredRelationship { get; set; }
        int PreferredRelationshipId { get; set; }
        IDbChildRelationship PreferredChildRelationship { get; set; }
        int PreferredChildRelationshipId { get; set; }
        /// <summary>
        /// Besides the relationship, it takes a marriage fact.
        /// </summary>
        void SetPreferredRelationship(IDbRelationship relationship, IDbFact marriageFact);
        bool SetFactPreferred(IDbFact fact);
        bool ClearFactPreferred(int factTypeId);
        IDbFact GetFactPreferred(int factTypeId);
        IList<IDbFact> GetFacts(int factTypeId);
        IDbFact CreateFact(int id, int factTypeId);
        bool AddFact(IDbFact fact);
        IDbMediaFile CreateMediaFile();
        /// <summary>
        /// Unlike on a fact or source, adding media here takes an integer order.
        /// </summary>
        bool AddMediaFile(IDbMediaFile mediaFile, int order);
        void Remove(IDbMediaFile mediaFile);
        IList<long> MediaFilesIds(bool includePrivate);
        IList<IDbMediaFile> MediaFiles { get; }
        IDbMediaFile PreferredMediaFile { get; set; }
        int PreferredMediaFileId { get; set; }
        IDbMediaLink GetMediaLink(int mediaId);
        IDbTask CreateTask();
        IDbNote CreateNote();
        bool Remove(IDbFact fact);
        bool Remove(IDbRelationship relationship);
        bool Remove(IDbTask task);
        bool Remove(IDbNote note);
        IList<IDbChildRelationship> ChildRelationships { get; }
        IDbChildRelationship CreateChildRelationship(IDbRelationship relationship);
        bool Remove(IDbChildRelationship child);
        IList<IDbSourceLink> AssociatedSourceLinks { get; }
        /// <summary>
        /// Both filter members test the person against PersonFilterParameters and return whether it
        /// matches.
        /// </summary>
        bool FilterMatchVital(PersonFilterParameters parameters);
        bool FilterMatch(PersonFilterParameters parameters);
        string Name { get; }
        int NameFactId { get; }
        string Sex { get; }
        int SexFactId { get; }
        string BirthDate { get; }
        /// <summary>
        /// A nullable int, so the year can be absent.
        /// </summary>
        int? BirthDateYear { get; }
        string BirthPlace { get; }
        int BirthPlaceID { get; }
        int BirthFactId { get; }
        string DeathDate { get; }
        string DeathPlace { get; }
        int DeathPlaceID { get; }
        int DeathFactId { get; }
        string MarriageDate { get; }
        string MarriagePlace { get; }
        int MarriagePlaceID { get; }
        int MarriageFactId { get; }
        string FamilyName { get; set; }
        string GivenName { get; set; }
        string NameSuffix { get; set; }
        string FullName { get; set; }
        string FullNameReversed { get; set; }
        string Title { get; set; }
        /// <summary>
        /// checkSpouse is passed in to choose whether the spouse is taken into account.
        /// </summary>
        bool IsLiving(bool checkSpouse);
        IList<IDbWebLink> WebLinks { get; }
        IDbWebLink CreateWebLink();
        bool Remove(IDbWebLink webLink);
        bool HasPlaces();
        DateTime UpdateDate { get; set; }
        ICropShape PreferredMediaFileCrop { get; set; }
    }
}
