/*
 * Describes a stored relationship between the people given by Person1ID and Person2ID, each with
 * its own order field, plus an integer status and nature and a private flag. Like a person, it
 * holds facts with a preferred fact per type, notes, child relationships and media files, with
 * members to create, add and remove them.
 */
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbRelationship.</summary>
    public interface IDbRelationship : IDbDataObject
    {
        int Person1ID { get; set; }
        int Person2ID { get; set; }
        int Status { get; set; }
        int Nature { get; set; }
        int Order1 { get; set; }
        int Order2 { get; set; }
        bool Private { get; set; }
        bool SetFactPreferred(IDbFact fact);
        bool ClearFactPreferred(int factTypeId);
        IDbFact GetFactPreferred(int factTypeId);
        IList<IDbFact> GetFacts(int factTypeId);
        bool IsLivingPersonInRelationship { get; }
        IDbFact CreateFact(int id, int factType);
        /// <summary>
        /// Differs from CreateFact by firstFactOfType, which the caller passes to say whether this
        /// fact is the first of its type.
        /// </summary>
        IDbFact CreateFactPreferred(int id, int factType, bool firstFactOfType);
        bool AddFact(IDbFact fact);
        IDbNote CreateNote();
        IList<IDbFact> Facts { get; }
        int FactCount { get; }
        IList<IDbFact> PreferredFacts { get; }
        IList<IDbNote> Notes { get; }
        bool Remove(IDbFact fact);
        bool Remove(IDbNote note);
        IList<IDbChildRelationship> ChildRelationships { get; }
        IDbChildRelationship CreateChildRelationship(IDbPerson person);
        /// <summary>
        /// This overload also sets privacy, order and two nullable nature values on the new child
        /// relationship.
        /// </summary>
        IDbChildRelationship CreateChildRelationship(IDbPerson person, bool isPrivate, int order, int? nature1, int? nature2);
        bool Remove(IDbChildRelationship child);
        IDbMediaFile CreateMediaFile();
        bool AddMediaFile(IDbMediaFile mediaFile, int order);
        void Remove(IDbMediaFile mediaFile);
        IList<long> MediaFilesIds(bool includePrivate);
        IList<IDbMediaFile> MediaFiles { get; }
        IDbMediaLink GetMediaLink(int mediaId);
        IList<IDbSourceLink> AssociatedSourceLinks { get; }
    }
}
