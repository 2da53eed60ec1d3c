/*
 * Applies a container of PersonModel3 sources, citations, persons and family relations to a
 * Velbelio database. Each item's UpdateState decides whether its record is created, changed or
 * removed. MergeContainer runs the passes in a fixed order: sources, then citations linked to
 * those sources, then persons with their name, gender and event facts, then relationships and
 * child links between the mapped persons, then relationship facts, and finally removal of bare
 * relationships with a zero person id. The passes share instance maps from container GIDs and pair
 * keys to database ids, so each pass depends on the maps filled before it. ImportContainer marks
 * everything as added, merges, and then updates the stored home and current person settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ancestry.PersonModel;
using PersonModel = Ancestry.PersonModel;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Services.Contracts.FamilySearch;
using MyFamily.Shared.Descendancy;
using VELBELIO.Services.FamilySearch;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Merge
{
    /// <summary>
    /// Merges changes from a PersonModel3 Container
    /// </summary>
    public class PM3toVelbelioMerge
    {

        /// <summary>
        /// Raised once per person whose UpdateState is set, after MergePerson returns, with the
        /// database person id and the state; a removed person reports the id it had.
        /// </summary>
        public event EventHandler<VELBELIO.Shared.EventArgs<Tuple<MyFamily.Shared.Interfaces.PersonID, Ancestry.PersonModel.UpdateStateEnum>>> PersonProcessed;
        /// <summary>
        /// Raised by the spouse and couple branch of MergeRelationships and by HandleChildRel when
        /// it creates a one-sided relationship; the id is the database relationship id.
        /// </summary>
        public event EventHandler<VELBELIO.Shared.EventArgs<Tuple<MyFamily.Shared.Interfaces.RelationshipID, Ancestry.PersonModel.UpdateStateEnum>>> RelationshipProcessed;
        /// <summary>
        /// Raised by ImportSources for each source that carries an UpdateState, removed ones
        /// included.
        /// </summary>
        public event EventHandler<VELBELIO.Shared.EventArgs<Tuple<MyFamily.Shared.Interfaces.SourceID, Ancestry.PersonModel.UpdateStateEnum>>> SourceProcessed;
        /// <summary>
        /// Raised by ImportCitations for each citation that carries an UpdateState; the id is a
        /// citation record id from the citation manager.
        /// </summary>
        public event EventHandler<VELBELIO.Shared.EventArgs<Tuple<MyFamily.Shared.Interfaces.SourceID, Ancestry.PersonModel.UpdateStateEnum>>> CitationProcessed;
        public event EventHandler<VELBELIO.Shared.EventArgs<Tuple<MyFamily.Shared.Interfaces.MediaID, Ancestry.PersonModel.UpdateStateEnum>>> MediaProcessed;

        /// <summary>
        /// Integer provider codes handed to the person external manager; this class looks up and
        /// creates external person records under the FamilySearch code.
        /// </summary>
        private class ExternalDataProvider
        {
            public const int Ancestry = 1;
            public const int RootsWeb = 2;
            public const int Genealogy = 3;
            public const int FamilySearch = 4;
            public const int Google = 100;
            public const int Yahoo = 101;
            public const int Bing = 102;
        }

        /// <summary>
        /// Ids of persons created by MergePerson for items in the Add state; nothing in the merge
        /// clears it, so repeated merges on one instance keep appending.
        /// </summary>
        public List<PersonID> NewPersons { get; set; }

        /// <summary>
        /// Ids of relationships created by MergeRelationships and HandleChildRel, in creation
        /// order.
        /// </summary>
        public List<RelationshipID> NewRelationships { get; set; }

        /// <summary>
        /// Ids of master sources created by ImportSources.
        /// </summary>
        public List<SourceID> NewSources { get; set; }

        /// <summary>
        /// Ids of citation records created by ImportCitations.
        /// </summary>
        public List<SourceID> NewCitiatons { get; set; }

        public List<MediaID> NewMedia { get; set; }

        /// <summary>
        /// Starts with empty New lists; the private maps below stay null until MergeContainer
        /// assigns them.
        /// </summary>
        public PM3toVelbelioMerge()
        {
            NewPersons = new List<PersonID>();
            NewRelationships = new List<RelationshipID>();
            NewSources = new List<SourceID>();
            NewCitiatons = new List<SourceID>();
            NewMedia = new List<MediaID>();
        }


        #region private members
        /// <summary>
        /// Container source GID to database master source id, built by ImportSources; removed
        /// sources get no entry.
        /// </summary>
        private Dictionary<GID, int> _sourceMap;
        /// <summary>
        /// Container citation GID to citation record id, built by ImportCitations and read by
        /// AttachCitationToFact.
        /// </summary>
        private Dictionary<GID, int> _citationMap;
        /// <summary>
        /// Container person GID to database person id. It is filled first from the numeric GID
        /// identifier and then overwritten by MergePerson with the new id of each added person.
        /// </summary>
        private Dictionary<GID, int> _personMap;
        /// <summary>
        /// Pair key "id1|id2" of two person ids to a relationship id. Order matters: "12|34" and
        /// "34|12" are different keys. It is seeded from every existing relationship with at least
        /// one non-zero side.
        /// </summary>
        private Dictionary<String, int> _relationshipMap;
        /// <summary>
        /// Key "relationshipId|personId" to child relationship id, used so that a person is not
        /// added twice as a child of the same relationship within one merge.
        /// </summary>
        private Dictionary<String, int> _childRelationshipMap;
        /// <summary>
        /// Database person id to that person's events whose fact type is flagged as a relationship
        /// fact; collected by MergePerson and applied by MergeRelationshipFacts once relationships
        /// exist.
        /// </summary>
        private Dictionary<int, List<Event>> _allRelationshipFacts;

        /// <summary>
        /// Shared parser for free-text event dates in GetPmDate.
        /// </summary>
        private static readonly DateAuthority DateAuth = new DateAuthority();

        /// <summary>
        /// Translates a family relation modifier into the nature stored on relationships and child
        /// relationships. A modifier missing from this map makes GetRelationshipNatureFromPmRel
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<FamilyRelationModifierType, RelationshipNature> _relModifierMap = new Dictionary<FamilyRelationModifierType, RelationshipNature>()
                    {
                        { FamilyRelationModifierType.Birth, RelationshipNature.Biological },
                        { FamilyRelationModifierType.Damaged, RelationshipNature.Unknown },
                        { FamilyRelationModifierType.Disputed, RelationshipNature.DisputedParentage },
                        { FamilyRelationModifierType.GeneticParent, RelationshipNature.Genetic },
                        { FamilyRelationModifierType.Guardian, RelationshipNature.Guardian },
                        { FamilyRelationModifierType.Other, RelationshipNature.Other },
                        { FamilyRelationModifierType.Unknown, RelationshipNature.Probable },
                        { FamilyRelationModifierType.Adopted, (RelationshipNature)13 },
                        { FamilyRelationModifierType.Foster, RelationshipNature.AdoptiveForParentsOnly },
                        { FamilyRelationModifierType.Surrogate, RelationshipNature.SurrogateForParentsNotInHousehold },
                        { FamilyRelationModifierType.Disowned, (RelationshipNature)8 },
                        { FamilyRelationModifierType.Step, (RelationshipNature)10 },
                        { FamilyRelationModifierType.AdoptedAndStep, (RelationshipNature)7 },
                        { FamilyRelationModifierType.FosterAndStep, (RelationshipNature)13 },
                        { FamilyRelationModifierType.SurrogateAndStep, (RelationshipNature)13 },
                    };

        /// <summary>
        /// Maps each PersonModel event type to an integer fact type id. Types mapped to 1000 are
        /// dropped by MergePerson, which skips every fact type id of 1000 or more; a type missing
        /// here throws KeyNotFoundException in GetFactTypeIdfromPersonModel.
        /// </summary>
        private Dictionary<PersonModel.EventType, int> mapFrom = new Dictionary<PersonModel.EventType, int> 
		{ 
			{PersonModel.EventType.Adult_Christening, 49},
			{PersonModel.EventType.Adult_Christening_Female, 5},
			{PersonModel.EventType.Adult_Christening_Male, 66},
			{PersonModel.EventType.Aliyah, 46},
			{PersonModel.EventType.Alternate, 6},
			{PersonModel.EventType.Alternate_Baptism, 86},
			{PersonModel.EventType.Alternate_Birth, 7},
			{PersonModel.EventType.Alternate_Burial, 8},
			{PersonModel.EventType.Alternate_Christening, 9},
			{PersonModel.EventType.Alternate_Death, 11},
			{PersonModel.EventType.Alternate_Marriage, 2},
			{PersonModel.EventType.Baptism, 12},
			{PersonModel.EventType.Bar_Mitzvah, 13},
			{PersonModel.EventType.Bas_Mitzvah, 14},
			{PersonModel.EventType.Blessing, 57},
			{PersonModel.EventType.Burial, 15},
			{PersonModel.EventType.Christening, 16},
			{PersonModel.EventType.Civil_Union, 17},
			{PersonModel.EventType.Clerical_Tonsure, 1000},
			{PersonModel.EventType.Cohen, 18},
			{PersonModel.EventType.Confirmation, 19},
			{PersonModel.EventType.Confirmation_LDS, 20},
			{PersonModel.EventType.Cremation, 1000},
			{PersonModel.EventType.Death, 3},
			{PersonModel.EventType.Education, 21},
			{PersonModel.EventType.Education_Enrollment, 87},
			{PersonModel.EventType.Education_Graduation, 83},
			{PersonModel.EventType.Education_Stop_Date, 89},
			{PersonModel.EventType.Emigration, 22},
			{PersonModel.EventType.Employment, 81},
			{PersonModel.EventType.Endowment, 59},
			{PersonModel.EventType.Engagement, 23},
			{PersonModel.EventType.First_Communion, 24},
			{PersonModel.EventType.Funeral, 50},
			{PersonModel.EventType.Graduation, 25},
			{PersonModel.EventType.Immigration, 26},
			{PersonModel.EventType.Imputed_Birth, 27},
			{PersonModel.EventType.Imputed_Death, 28},
			{PersonModel.EventType.Job, 29},
			{PersonModel.EventType.Live_Birth, 30},
			{PersonModel.EventType.Living, 31},
			{PersonModel.EventType.Marriage, 32},
			{PersonModel.EventType.Matzah_Mitzvah, 55},
			{PersonModel.EventType.Meeting, 33},
			{PersonModel.EventType.Military, 88},
			{PersonModel.EventType.Naturalization, 4},
			{PersonModel.EventType.Nationality, 77},
			{PersonModel.EventType.Nationality_Change, 76},
			{PersonModel.EventType.Nationality_Loss, 75},
			{PersonModel.EventType.Nationality_Movement, 78},
			{PersonModel.EventType.Occupation, 58},
			{PersonModel.EventType.Ordinance, 34},
			{PersonModel.EventType.Ordinance_Deceased_Baptism, 54},
			{PersonModel.EventType.Ordinance_Deceased_Sealing_To_Parents, 35},
			{PersonModel.EventType.Ordinance_Deceased_Sealing_To_Spouse, 65},
			{PersonModel.EventType.Ordinance_Initiatory, 60},
			{PersonModel.EventType.Ordinance_Living_Baptism, 38},
			{PersonModel.EventType.Ordinance_Living_Sealing_To_Parents, 61},
			{PersonModel.EventType.Ordinance_Living_Sealing_To_Spouse, 91},
			{PersonModel.EventType.Ordinance_Special_Ordinance, 39},
			{PersonModel.EventType.Pre_1996_Census, 90},
			{PersonModel.EventType.Property, 52},
			{PersonModel.EventType.Residence, 1000},
			{PersonModel.EventType.Residence_Movement, 1000},
			{PersonModel.EventType.Residence_Stay, 1000},
			{PersonModel.EventType.Retirement, 1000},
			{PersonModel.EventType.Seminary, 40},
			{PersonModel.EventType.Special_Ordinance, 41},
			{PersonModel.EventType.Summary, 1000},
			{PersonModel.EventType.Summary_Creation, 1000},
			{PersonModel.EventType.Tax, 62},
			{PersonModel.EventType.Termination, 67},
			{PersonModel.EventType.Tevilah, 42},
			{PersonModel.EventType.Torah_Honor, 43},
			{PersonModel.EventType.Tribe, 74},
			{PersonModel.EventType.Visitation, 44},
			{PersonModel.EventType.Vocation, 82},
			{PersonModel.EventType.Will, 47},
			{PersonModel.EventType.Unspecified, 1000},
			{PersonModel.EventType.CensusRecord, 1000},
			{PersonModel.EventType.CensusRecordFamily, 1000},
			{PersonModel.EventType.Clan, 51},
			{PersonModel.EventType.Memorial, 1000},
			{PersonModel.EventType.GraveSite, 56},
			{PersonModel.EventType.MilitaryServiceLocation, 45}
		};

        #endregion //private members

        #region Public Methods

        /// <summary>
        /// Reads a person GID's identifier as an int database id; Convert throws if the identifier
        /// is not an integer, so Change and Remove persons must carry their database ids in their
        /// GIDs.
        /// </summary>
        private int ConvertPersonGidToInt(GID Gid)
        {
            return (Convert.ToInt32(Gid.Identifier));
        }

        /// <summary>
        /// Import a Container of PersonModel3 objects into VelbelioDatabase
        /// </summary>
        public void ImportContainer(IVelbelioDatabaseNext db, Container pmContainer)
        {
            //initialize 
            foreach (Citation cit in pmContainer.Citations)
            {
                // Every citation is treated as new, so ImportCitations creates a record for each
                // instead of looking one up by GID.
                cit.UpdateState = UpdateStateEnum.Add;
            }

            foreach (CitationSource srcCit in pmContainer.Sources)
            {
                // Sources are marked as new in the same way, so each gets a fresh master source
                // that the new citations then reference through the source map.
                srcCit.UpdateState = UpdateStateEnum.Add;
            }

            foreach (Person person in pmContainer.Persons)
            {
                // Persons, their family relations and their events are marked as added. Names and
                // genders are not marked here, but MergePerson forces every attribute of an added
                // person to Add, so they are created too.
                person.UpdateState = UpdateStateEnum.Add;
                foreach (FamilyRelation fr in person.Family)
                {
                    fr.UpdateState = UpdateStateEnum.Add;
                }

                foreach (Event event1 in person.Events)
                {
                    event1.UpdateState = UpdateStateEnum.Add;
                }
            }

            foreach (Media med in pmContainer.Media)
            {
                med.UpdateState = UpdateStateEnum.Add;
            }

   
            // After this call _personMap holds the new database id of every container person,
            // which the home person lookup below needs.
            MergeContainer(db, pmContainer); //Import the pm3 container.

            // The home person defaults to the first container person, so the container must hold
            // at least one person; indexing an empty list throws.
            GID homePerson = pmContainer.Persons[0].Gid;

            // When a tree with members exists, its first member's root person replaces that
            // default.
            if (pmContainer.Trees.Count > 0 && pmContainer.Trees[0].Members.Count > 0)
            {
                homePerson = pmContainer.Trees[0].Members[0].RootPersonGid;
            }

            const String kVelbelioHomePersonKey = "HomePerson";

            // The root person GID must be one of the container persons, otherwise this lookup
            // throws KeyNotFoundException.
            int homePersonInt = _personMap[homePerson];


            IDbSetting homePersonIdSetting = db.DbSettingsManager.Get(kVelbelioHomePersonKey);
            // The stored value is read before any change, so both comparisons below use the
            // previous home person id.
            var homePid = (PersonID)homePersonIdSetting.IntValue;

            // The setting is written only when the imported home person differs from the stored
            // one; e.g. stored 5 and imported 17 writes 17, while stored 17 writes nothing.
            if (homePid != (PersonID)homePersonInt)
            {
                homePersonIdSetting.IntValue = homePersonInt;
                homePersonIdSetting.Save();
            }

            IDbSetting currentPersonIdSetting = db.DbSettingsManager.Get("CurrentPerson");

            // CurrentPerson moves to the new home person under the same condition, so an unchanged
            // home person leaves the current person as it was.
            if (homePid != (PersonID)homePersonInt)
            {
                currentPersonIdSetting.IntValue = homePersonInt;
                currentPersonIdSetting.Save();
            }

        }

        /// <summary>
        /// Import a Container into the VelbelioDatabase.
        /// This algorithm does the following:
        /// --Iterate each PM3 entity in the container (GEDX)
        /// --Each entity has an UpdateState.  This indicates what type of change has been made to the object.
        /// --Each object must be applied to the DB in order of UpdateState:
        /// --Add new objects
        /// --Change objects
        /// --Removed Objects
        /// --Each object type (source, location, person, family) must have references to all objects
        /// --Of the preceeding type fessed back (I.E. new objects get new Intid fed to all objects in referrring
        /// --collection -- Citiations with type add, change, remove.
        /// --Objects get addede to there repsective input stores via _sourceMap,etc.
        /// --Finally the container gets added to the database. 
        /// </summary>
        public void MergeContainer(IVelbelioDatabaseNext db, Container pmContainer)
        {
            // Sources must come first because ImportCitations resolves each citation's SourceGid
            // through the returned map.
            _sourceMap = ImportSources(db, pmContainer.Sources);
            // Citations come before persons so that AttachCitationToFact can resolve evidence
            // pointers while person facts are created.
            _citationMap = ImportCitations(db, _sourceMap, pmContainer.Citations);

            _personMap = new Dictionary<GID, int>();
            _relationshipMap = new Dictionary<string, int>();
            _childRelationshipMap = new Dictionary<string, int>();

            //*** Create a Map of existing Relationships Person1&2 are already in map
            foreach (IDbRelationship rel in db.DbRelationshipManager.GetAll())
            {
                // Relationships with both sides zero are left out of the map; one with a single
                // zero side is kept, giving keys such as "0|57".
                if (rel.Person1ID != 0 || rel.Person2ID != 0)
                {
                    string relMapKey = CreateRelMapKey(rel.Person1ID, rel.Person2ID);
                    // Only the first relationship found for a given ordered pair is mapped; later
                    // ones with the same pair are ignored.
                    if (!_relationshipMap.ContainsKey(relMapKey))
                    {
                        _relationshipMap.Add(relMapKey, rel.ID);
                    }
                }
            }

            foreach (Person person in pmContainer.Persons)
            {
                // Seeds every person with the id encoded in its GID; Dictionary.Add throws
                // ArgumentException if two container persons share a GID.
                _personMap.Add(person.Gid, ConvertPersonGidToInt(person.Gid));
            }

            // Recreated on each merge, so only facts from this container are applied.
            _allRelationshipFacts = new Dictionary<int, List<Event>>();
            //Spin through persons, create PersonModel3Id to VelbelioPerson.Intid Map
            foreach (FsPerson person in pmContainer.Persons)
            {
                // The foreach casts every container person to FsPerson, so a person of another
                // type throws InvalidCastException.
                List<Event> relFacts = new List<Event>();
                // MergePerson may replace _personMap[person.Gid] with a newly created id, so the
                // map lookups below must follow this call.
                PersonID id = MergePerson(db, person, out relFacts); //Pass in person to be inserted in VelbelioDb
                //****
                //* Raise event for Person Processed
                //****
                if (person.UpdateState.HasValue)
                {
                    // Persons without an UpdateState were skipped by MergePerson, which returned
                    // id 0 for them, and they report nothing.
                    PersonProcessed.Raise(this, new VELBELIO.Shared.EventArgs<Tuple<PersonID, UpdateStateEnum>>(Tuple.Create(id, person.UpdateState.Value)));
                }

                if (relFacts.Count > 0)
                {
                    // Keyed by the database id now in _personMap, which for an added person is the
                    // id just created.
                    _allRelationshipFacts.Add(_personMap[person.Gid], relFacts);
                }
            }

            //These will have to be updated when the group sheet PMechanism is implemented
            var preferredRelationshipsMap
                = pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => person.Family.Where(f => f.Type == FamilyRelationType.Spouse || f.Type == FamilyRelationType.Couple));
            // Spouse and couple relations are merged first, so the relationships they create are
            // already in _relationshipMap when HandleChildRel looks keys up. ToDictionary above
            // throws if two persons map to the same database id.
            MergeRelationships(db, preferredRelationshipsMap);

            var allFemaleRelationshipsMap
              = pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => person.Family.Where(f => f.Type == FamilyRelationType.Parent));
            MergeRelationships(db, allFemaleRelationshipsMap);

            var allMaleRelationshipsMap
              = pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => person.Family.Where(f => f.Type == FamilyRelationType.Child || f.Type == FamilyRelationType.Sibling));
            // Child and sibling relations are handled per person: HandleChildRel pairs each Child
            // target with each Sibling target as the two sides of a relationship and adds this
            // person as its child.
            MergeRelationships(db, allMaleRelationshipsMap);

            // Runs after all relationships exist, since each fact is stored on a relationship
            // found between the two persons.
            MergeRelationshipFacts(db);

            // Runs last, so a zero-sided relationship that received child links, facts or other
            // links in the passes above is kept.
            CleanUnknownRelationships(db);
        }

        #endregion //Public Methods

        #region Private Methods
        /// <summary>
        /// Apply the collected relationship facts to the relationships between
        /// each person and the target person of the fact
        /// </summary>
        private void MergeRelationshipFacts(IVelbelioDatabaseNext db)
        {
            // For each person with collected relationship facts, finds the relationship to the
            // fact's target person and adds, changes or removes the fact on it.
            foreach (KeyValuePair<int, List<Event>> person1RelFacts in _allRelationshipFacts)
            {
                // The key is already a database person id, so the person is fetched directly.
                IDbPerson person1 = db.DbPersonManager.Get(person1RelFacts.Key);
                foreach (var evnt in person1RelFacts.Value)
                {
                    // Facts whose target is missing or not among the container persons are
                    // dropped.
                    if (evnt.TargetGid != null && _personMap.ContainsKey(evnt.TargetGid))
                    {
                        IDbPerson person2 = db.DbPersonManager.Get(_personMap[evnt.TargetGid]);
                        // Takes the first relationship of person1 that has person2 on either side;
                        // facts for a pair with no relationship are dropped.
                        IDbRelationship rel = person1.Relationships.FirstOrDefault(r => r.Person1ID == person2.ID || r.Person2ID == person2.ID);
                        if (rel != null)
                        {
                            IDbFact relFact = null;
                            var factTypeId = FactTypeID.None;
                            // The event type goes through mapFrom; a type absent from it throws
                            // KeyNotFoundException, which this method does not catch.
                            factTypeId = (FactTypeID)GetFactTypeIdfromPersonModel(evnt.Type);
                            // Events without an UpdateState, or whose mapped type is None, leave
                            // the relationship untouched.
                            if (evnt.UpdateState != null && factTypeId != FactTypeID.None)
                            {
                                switch (evnt.UpdateState)
                                {
                                    case UpdateStateEnum.Add:
                                        relFact = rel.CreateFact(0, (int)factTypeId);
                                        // The relationship is saved right after CreateFact and
                                        // before the fact data is filled, the same order
                                        // MergePerson uses for person facts.
                                        rel.Save();
                                        UpdateFactData(db, relFact, evnt);
                                        // The new fact becomes preferred when none is preferred
                                        // for this type yet or when the event's Priority is 1;
                                        // e.g. a second marriage fact with Priority 2 stays
                                        // non-preferred.
                                        if (rel.GetFactPreferred((int)factTypeId) == null || evnt.Priority == 1)
                                        {
                                            rel.SetFactPreferred(relFact);
                                        }
                                        AttachCitationToFact(db, relFact, evnt.Evidence, _citationMap);
                                        AttachMediaToFact();
                                        relFact.Save();
                                        break;
                                    case UpdateStateEnum.Change:
                                        if (evnt.Id != null)
                                        {
                                            // Change and Remove need the event Id to hold the
                                            // database fact id; GetFactId throws if it is not an
                                            // integer.
                                            relFact = db.DbFactManager.Get((int)GetFactId(evnt.Id));
                                            UpdateFactData(db, relFact, evnt);
                                            AttachCitationToFact(db, relFact, evnt.Evidence, _citationMap);
                                            AttachMediaToFact();
                                            relFact.Save();
                                        }
                                        break;
                                    case UpdateStateEnum.Remove:
                                        if (evnt.Id != null)
                                        {
                                            relFact = db.DbFactManager.Get((int)GetFactId(evnt.Id));
                                            // Remove only takes the fact out of the relationship's
                                            // Facts collection; the save below persists that.
                                            rel.Facts.Remove(relFact);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                rel.Save();
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Merge the relationships from the family relationships for a set of person.
        /// </summary>
        private void MergeRelationships(IVelbelioDatabaseNext db, Dictionary<int, IEnumerable<FamilyRelation>> familyRelations)
        {
            // Keys are database person ids; values are that person's relations of the kinds the
            // caller selected.
            foreach(var fr in familyRelations)
            {
                foreach (FamilyRelation rel in fr.Value)
                {
                    try
                    {
                        // Relations without an UpdateState are skipped.
                        if (!rel.UpdateState.HasValue)
                        {
                            continue;
                        }
                        //Instead of rootID with Spouses, I think we should just add neutral relationships for all
                        //children of each person.  Otherwise, we are putting "data" into the root rec which is a detriment
                        //to understanding intent

                        //new api
                        IDbPerson thisPerson = db.DbPersonManager.Get(fr.Key);
                        // The relation target must be a container person; a missing GID throws
                        // KeyNotFoundException, which the catch below absorbs so only this
                        // relation is skipped.
                        IDbPerson otherPerson = db.DbPersonManager.Get(_personMap[rel.TargetGid]);

                        IDbRelationship dbRel = null;

                        switch (rel.Type)
                        {
                            case FamilyRelationType.Spouse:
                            case FamilyRelationType.Couple:
                                // Couple puts this person first and the other second; Spouse
                                // reverses that. E.g. for this person 12 and other person 34,
                                // Couple gives key "12|34" and Spouse gives "34|12".
                                IDbPerson relPerson1 = (rel.Type == FamilyRelationType.Couple) ? thisPerson : otherPerson;
                                IDbPerson relPerson2 = (rel.Type == FamilyRelationType.Spouse) ? thisPerson : otherPerson;

                                string relMapKey = CreateRelMapKey(relPerson1.ID, relPerson2.ID);

                                switch (rel.UpdateState.Value)
                                {
                                    case UpdateStateEnum.Add:
                                        // An existing relationship for the key is reused. This
                                        // person takes it as preferred when Priority is 1 or none
                                        // is set, and the other person only when it has none.
                                        // Nothing is created and no event is raised.
                                        if (_relationshipMap.ContainsKey(relMapKey))
                                        {
                                            if ((rel.Priority != null && rel.Priority.Value == 1) || thisPerson.PreferredRelationshipId == 0)
                                            {
                                                thisPerson.PreferredRelationshipId = _relationshipMap[relMapKey];
                                            }
                                            if (otherPerson.PreferredRelationshipId == 0)
                                            {
                                                otherPerson.PreferredRelationshipId = _relationshipMap[relMapKey];
                                            }
                                            continue; //relationship already exists for this mapKey.  
                                        }
                                        // A new relationship gets the modifier's nature and Status
                                        // 1 and is saved before its id goes into _relationshipMap.
                                        dbRel = db.DbRelationshipManager.CreateRelationship(relPerson1, relPerson2);
                                        NewRelationships.Add((RelationshipID)dbRel.ID);
                                        dbRel.Nature = GetRelationshipNatureFromPmRel(rel.Modifier);
                                        dbRel.Status = 1;
                                        dbRel.Save();
                                        _relationshipMap.Add(relMapKey, dbRel.ID);
                                        // Same preference rule as above for this person.
                                        if ((rel.Priority != null && rel.Priority.Value == 1) || thisPerson.PreferredRelationshipId == 0)
                                        {
                                            thisPerson.PreferredRelationshipId = dbRel.ID;
                                        }
                                        //NOTE: We directly set otherPerson.PreferredRelationshipId, because the other person could already have a preferred relationship.  If we use the set methods, it will override the relationship regardless of facts.
                                        IDbRelationship otherpersonPreferredRelationship = db.DbRelationshipManager.Get(otherPerson.PreferredRelationshipId);
                                        // The other person's preferred relationship is replaced
                                        // only when it is missing or has a zero side.
                                        if (otherpersonPreferredRelationship == null || otherpersonPreferredRelationship.Person1ID == 0 || otherpersonPreferredRelationship.Person2ID == 0)
                                        {
                                            otherPerson.PreferredRelationshipId = dbRel.ID;
                                        }

                                        break;

                                    case UpdateStateEnum.Change:
                                        // A Change whose key is already mapped is skipped, so a
                                        // pair already handled in this merge is not edited again.
                                        if (_relationshipMap.ContainsKey(relMapKey))
                                        {
                                            continue;
                                        }

                                        // Change and Remove read the relation Id as a database
                                        // relationship id.
                                        dbRel = db.DbRelationshipManager.Get(Convert.ToInt32(rel.Id));
                                        dbRel.Person1ID = relPerson1 == null ? 0 : relPerson1.ID;
                                        dbRel.Person2ID = relPerson2 == null ? 0 : relPerson2.ID;
                                        dbRel.Nature = GetRelationshipNatureFromPmRel(rel.Modifier);
                                        _relationshipMap.Add(relMapKey, dbRel.ID);

                                        if ((rel.Priority != null && rel.Priority.Value == 1) || thisPerson.PreferredRelationshipId == 0)
                                        {
                                            // Here this person goes through
                                            // SetPreferredRelationship instead of a direct id
                                            // assignment.
                                            thisPerson.SetPreferredRelationship(dbRel, null);
                                        }
                                        if (otherPerson.PreferredRelationshipId == 0)
                                        {
                                            otherPerson.PreferredRelationshipId = dbRel.ID;
                                        }
                                        dbRel.Save();
                                        break;

                                    case UpdateStateEnum.Remove:
                                        // Remove deletes the relationship without touching
                                        // _relationshipMap or either person's preferred id.
                                        dbRel = db.DbRelationshipManager.Get(Convert.ToInt32(rel.Id));
                                        db.DbRelationshipManager.RemoveObject(dbRel);
                                        break;
                                }
                                //Raise events for new/edited relationshps
                                this.RelationshipProcessed.Raise(this, new VELBELIO.Shared.EventArgs<Tuple<RelationshipID, UpdateStateEnum>>(Tuple.Create((RelationshipID)dbRel.ID, rel.UpdateState.Value)));
                                break;

                            case FamilyRelationType.Child:
                            case FamilyRelationType.Sibling:
                                // Each Child relation of this person is paired with every Sibling
                                // relation of the same person, the Child target as first side and
                                // the Sibling target as second; with no Sibling relations the
                                // second side is empty. E.g. Child target 12 and Sibling target 34
                                // give key "12|34"; alone, "12|0".
                                if (rel.Type == FamilyRelationType.Child)
                                {
                                    List<FamilyRelation> parents = fr.Value.Where(r => r.Type == FamilyRelationType.Sibling).ToList();
                                    if (parents.Count == 0)
                                    {
                                        HandleChildRel(db, thisPerson, rel, null);
                                    }
                                    else
                                    {
                                        foreach (FamilyRelation parent in parents)
                                        {
                                            HandleChildRel(db, thisPerson, rel, parent);
                                        }
                                    }
                                }
                                //As well as siblings only with explicit identifier relationships
                                if (rel.Type == FamilyRelationType.Sibling)
                                {
                                    // Sibling relations are paired the same way from their side,
                                    // so each Child and Sibling pair reaches HandleChildRel twice;
                                    // when the first call added the child, the second finds its
                                    // entry in _childRelationshipMap and returns.
                                    List<FamilyRelation> siblings = fr.Value.Where(r => r.Type == FamilyRelationType.Child).ToList();
                                    if (siblings.Count == 0)
                                    {
                                        HandleChildRel(db, thisPerson, null, rel);
                                    }
                                    else
                                    {
                                        foreach (FamilyRelation sibling in siblings)
                                        {
                                            HandleChildRel(db, thisPerson, sibling, rel);
                                        }
                                    }
                                }
                                break;
                        }
                    }
  
                    catch (Exception ex)
                    {
                        // Any exception while merging one relation is caught here and the loop
                        // moves on to the next relation.
                        string.Format("Error merging relationships: {0}", ex.Message);                        
                    }
                }//end foreach
            }   
        }

        /// <summary>
        /// Deletes mapped relationships that have a zero person id on either side and carry nothing
        /// else.
        /// </summary>
        private void CleanUnknownRelationships(IVelbelioDatabaseNext db)
        {
            // Nothing to do without a database or when no pair keys were mapped.
            if (db == null || !_relationshipMap.Any())
            {
                return;
            }
            // Walks every mapped pair, both those loaded from the database at the start and those
            // created during this merge.
            foreach (KeyValuePair<String, int> entry in _relationshipMap)
            {
                // Keys have the form "id1|id2"; e.g. "0|57" splits into "0" and "57", so that
                // relationship is a candidate for removal.
                String[] ids = entry.Key.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (ids.Count() == 2)
                {
                    if (ids[0] == "0" || ids[1] == "0")
                    {
                        //If the relationship has a zero on either side, we should remove it.
                        //This is because we have naive extraction that extracts relationshipos for all attributes.
                        //So, if we have an individual/event that doesn't specify a persons id, e.g. "father" or "mother"
                        //in the event related persons, then we create a relationship with 0 and one of the
                        //valid ids.  
                        IDbRelationship relationship = db.DbRelationshipManager.Get(entry.Value);
                        // A relationship that no longer exists, e.g. one deleted by a Remove
                        // relation, is skipped.
                        if (relationship == null)
                            continue;

                        // Removed only when it has no source links, child relationships, facts,
                        // media, notes or preferred facts; a null collection counts as empty.
                        if ((relationship.AssociatedSourceLinks == null || !relationship.AssociatedSourceLinks.Any()) &&
                            (relationship.ChildRelationships == null || !relationship.ChildRelationships.Any()) &&
                            (relationship.Facts == null || !relationship.Facts.Any()) &&
                            (relationship.MediaFiles == null || !relationship.MediaFiles.Any()) &&
                            (relationship.Notes == null || !relationship.Notes.Any()) &&
                            (relationship.PreferredFacts == null || !relationship.PreferredFacts.Any()))
                            db.DbRelationshipManager.RemoveObject(relationship);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a pair key from the database ids of two relation targets, using 0 for a missing
        /// relation; e.g. targets mapped to 12 and none give "12|0". A target not in _personMap
        /// throws KeyNotFoundException.
        /// </summary>
        private String CreateRelMapKey(FamilyRelation rel1, FamilyRelation rel2)
        {
            int id1 = 0, id2 = 0;
            if (rel1 != null)
            {
                id1 = _personMap[rel1.TargetGid];
            }
            if (rel2 != null)
            {
                id2 = _personMap[rel2.TargetGid];
            }
            return CreateRelMapKey(id1, id2);
        }

        /// <summary>
        /// Joins two ids with a vertical bar in the given order, e.g. 12 and 34 give "12|34"; the
        /// same format keys both _relationshipMap and _childRelationshipMap.
        /// </summary>
        private String CreateRelMapKey(int id1, int id2)
        {
            return string.Format("{0}|{1}", id1, id2);
        }

        /// <summary>
        /// Adds, changes or removes the child link between a person and the relationship of its two
        /// relation targets. rel1 is the first side and rel2 the second; at least one must be set,
        /// and the UpdateState and Id of the first non-null one drive the action.
        /// </summary>
        private void HandleChildRel(IVelbelioDatabaseNext db, IDbPerson person, FamilyRelation rel1, FamilyRelation rel2)
        {
            IDbRelationship relationship = null;
            FamilyRelation rel = rel1 ?? rel2;
            String mapKey = CreateRelMapKey(rel1, rel2);

            //Create "unknown relationships if they haven't been created in earlier steps!!!
            if (rel1 == null || rel2 == null)
            {
                // A one-sided relationship is created on demand with the missing side null, then
                // reported as added and mapped; a two-sided relationship is never created here and
                // must already be in _relationshipMap.
                if (!_relationshipMap.ContainsKey(mapKey))
                {
                    IDbPerson p1 = rel1 == null ? null : db.DbPersonManager.Get(_personMap[rel1.TargetGid]);
                    IDbPerson p2 = rel2 == null ? null : db.DbPersonManager.Get(_personMap[rel2.TargetGid]);
                    relationship = db.DbRelationshipManager.CreateRelationship(p1, p2);
                    RelationshipProcessed.Raise(this, new VELBELIO.Shared.EventArgs<Tuple<RelationshipID, UpdateStateEnum>>(Tuple.Create((RelationshipID)relationship.ID, UpdateStateEnum.Add)));
                    NewRelationships.Add((RelationshipID)relationship.ID);
                    _relationshipMap.Add(mapKey, relationship.ID);
                }
            }

            // If no relationship exists for a two-sided key, nothing happens.
            if (_relationshipMap.ContainsKey(mapKey))
            {
                // The driving relation must carry an UpdateState; otherwise the link is left as it
                // is.
                if (rel.UpdateState != null)
                {
                    relationship = db.DbRelationshipManager.Get(_relationshipMap[mapKey]);


                    string childRelMapKey = CreateRelMapKey(relationship.ID, person.ID);
                    // Once a child entry is recorded for this relationship and person, later calls
                    // return here whatever their update state.
                    if (_childRelationshipMap.ContainsKey(childRelMapKey))
                    {
                        return; //child already exists for this (mapKey) relationship
                    }

                    IDbChildRelationship childRelationship = null;
                    switch (rel.UpdateState.Value)
                    {
                        case UpdateStateEnum.Add:
                            // The new child link is saved and recorded before its natures are set;
                            // the final Save below stores the natures and the preferred flag.
                            childRelationship = relationship.CreateChildRelationship(person);
                            childRelationship.Save();
                            _childRelationshipMap.Add(CreateRelMapKey(relationship.ID, person.ID), childRelationship.ID);

                            if (rel1 != null)
                            {
                                // Each side's nature comes from that relation's own modifier.
                                childRelationship.Nature1 = GetRelationshipNatureFromPmRel(rel1.Modifier);
                            }

                            if (rel2 != null)
                            {
                                childRelationship.Nature2 = GetRelationshipNatureFromPmRel(rel2.Modifier);
                            }

                            //the person currently has a preferred child relationship but in this case the modifiers indicate it 
                            //shouldn't be the preferred one.  It's a bit convoluted but there are cases
                            //where we can only "decide" that a child relationship is the preferred one once we get to the second
                            //(or third, etc.) child relationship - example:
                            //in the FamilySearch dataset there are child relationships where it takes a second look at the relationship to determine
                            //that it isn't simply a "guardian" relationship or "adoption".  In FS for example the spouseMother
                            //relationship has a Biological type while the other has a different FamilyRelationModifierType (e.g. Adopted) and then it makes sense to
                            //make the spouseMother relationship the preferred one for all facts because it obviously best to have one
                            //preferred relationship for all facts otherwise there will be confusion and it could get messy.  Once a child relationship has been determined NOT to be the preferred child relationship
                            //only then can we move forward with a different preferredChildRelationship for different facts (e.g birth facts and death facts).  
                            if (person.PreferredChildRelationshipId != 0 && rel1 != null && rel2 != null)
                            {
                                // When both sides carry Priority 1 and the person already has a
                                // preferred child link, that earlier link is deleted outright and
                                // the person's preferred id cleared, so this link can take its
                                // place.
                                if (rel1.Priority.HasValue && rel2.Priority.HasValue && rel1.Priority.Value == 1 && rel2.Priority.Value == 1)
                                {
                                    //delete the previous preferred child rel
                                    IDbChildRelationship previousPrefChildRel = db.DbChildRelationshipManager.Get(person.PreferredChildRelationshipId);
                                    if (previousPrefChildRel != null)
                                    {
                                        db.DbChildRelationshipManager.RemoveObject(previousPrefChildRel);
                                    }
                                    person.PreferredChildRelationshipId = 0;
                                }
                            }

                            //if the previous preferred child rel is no longer there (as is the case frequently with FamilySearch data because the guardian relationships
                            //are wiped out and replaced at times) then remove the previous preferred child rel
                            if (person.PreferredChildRelationshipId != 0)
                            {
                                // A preferred id that points at a missing child link, or at one
                                // whose relationship has both sides zero, is cleared.
                                IDbChildRelationship previousPrefChildRel = db.DbChildRelationshipManager.Get(person.PreferredChildRelationshipId);
                                if (previousPrefChildRel == null || (previousPrefChildRel.Relationship.Person1ID == 0 && previousPrefChildRel.Relationship.Person2ID == 0))
                                {
                                    person.PreferredChildRelationshipId = 0;
                                }
                            }

                            //only make this the preferred child relationship if it has a priority of "preferred"
                            childRelationship.Preferred = (person.PreferredChildRelationshipId == 0 && rel.Priority != null && rel.Priority.Value == 1 ? true : false);
                            // Saves the natures and the preferred flag, which is true only when no
                            // preferred id remains and the driving relation has Priority 1; this
                            // method does not itself set the person's preferred child relationship
                            // id.
                            childRelationship.Save();
                            break;

                        case UpdateStateEnum.Change:
                            // Change reads the driving relation's Id as a child relationship id;
                            // an unknown id leaves nothing to update.
                            childRelationship = db.DbChildRelationshipManager.Get(Convert.ToInt32(rel.Id));
                            if (childRelationship != null)
                            {
                                if (rel1 != null)
                                {
                                    childRelationship.Nature1 = GetRelationshipNatureFromPmRel(rel1.Modifier);
                                }

                                if (rel2 != null)
                                {
                                    childRelationship.Nature2 = GetRelationshipNatureFromPmRel(rel2.Modifier);
                                }
                                //only make this the preferred child relationship if it has a priority of "preferred"
                                childRelationship.Preferred = (person.PreferredChildRelationshipId == 0 && rel.Priority != null && rel.Priority.Value == 1 ? true : false);
                                // Preferred is recomputed with the same rule as for Add.
                                childRelationship.Save();
                            }
                            break;

                        case UpdateStateEnum.Remove:
                            // Remove deletes the child link only when a second-side relation is
                            // present and is itself in the Remove state; with no second side
                            // nothing is deleted.
                            childRelationship = db.DbChildRelationshipManager.Get(Convert.ToInt32(rel.Id));
                            if (rel2 != null)
                            {
                                if (rel2.UpdateState != null)
                                {
                                    if (rel2.UpdateState.Value == UpdateStateEnum.Remove)
                                    {
                                        db.DbChildRelationshipManager.RemoveObject(childRelationship);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Merge a PersonModel3 person into an VelbelioPerson.
        /// </summary>
        /// <returns></returns>
        private PersonID MergePerson(IVelbelioDatabaseNext db, Services.FamilySearch.FsPerson pmPerson, out List<Event> relationshipFacts)
        {
            // Applies one person's UpdateState and then merges its names, genders and events as
            // facts, returning the database person id or 0 when nothing was done. Events whose
            // fact type is a relationship fact are returned through relationshipFacts instead of
            // being stored. The list is assigned first so the caller always gets one, even on
            // early returns.
            relationshipFacts = new List<Event>();
            if (pmPerson.UpdateState == null)
                return ((PersonID)0);

            IDbPerson velbelioPerson = null;

            switch (pmPerson.UpdateState)
            {
                case UpdateStateEnum.Add:
                    // An added person gets a new record, and _personMap is pointed at its id so
                    // relations and later lookups use it.
                    velbelioPerson = db.DbPersonManager.CreatePerson(0, default(Guid));
                    NewPersons.Add((PersonID)velbelioPerson.ID);
                    _personMap[pmPerson.Gid] = velbelioPerson.ID;
                    break;

                case UpdateStateEnum.Change:
                    // Change expects the GID identifier to be the existing database id.
                    velbelioPerson = db.DbPersonManager.Get(ConvertPersonGidToInt(pmPerson.Gid));
                    break;

                case UpdateStateEnum.Remove:
                    velbelioPerson = db.DbPersonManager.Get(ConvertPersonGidToInt(pmPerson.Gid));
                    db.DbPersonManager.RemoveObject(velbelioPerson);
                    // A removed person returns before its attributes, external record or evidence
                    // are processed.
                    return ((PersonID)velbelioPerson.ID); //If personrecord deleted, nothing else to do.

                default:
                    // Any other state value yields 0 with no changes.
                    return ((PersonID)0);
            }

            //NOTE: The VELBELIO App never had a true external identifer other than FS.  This right here is a hack to carry over the "FromWhereData"
            //information from FS.
            Identifier externalPersonIdentifier
                = pmPerson.Identifiers.FirstOrDefault(id => id.Type == IdentifierType.Persistent);
            // Only the first Persistent identifier is stored. An existing FamilySearch record
            // whose ExternalId equals one of the person's Persistent identifier Ids is deleted and
            // recreated from the first identifier's Value; an existing record with no such match
            // is kept unchanged.
            if (externalPersonIdentifier != null)
            {
                int personExternalId = db.DbPersonExternalManager.FindPersonExternal((int)ExternalDataProvider.FamilySearch, velbelioPerson.ID);
                IDbPersonExternal externalPerson = db.DbPersonExternalManager.Get(personExternalId);
                if (externalPerson != null && pmPerson.Identifiers.FirstOrDefault(id => id.Type == IdentifierType.Persistent && id.Id == externalPerson.ExternalId) != null)
                {
                    db.DbPersonExternalManager.RemoveObject(externalPerson);
                    externalPerson = null;
                }
                if (externalPerson == null)
                {
                    db.DbPersonExternalManager.CreatePersonExternal(0, velbelioPerson.ID, (int)ExternalDataProvider.FamilySearch, externalPersonIdentifier.Value);
                }
            }

            //Merge person attributes names, genders, events
            List<AttributeBase> pmAttributes = new List<AttributeBase>();
            // Names, genders and events are processed in that order in one loop.
            pmAttributes.AddRange(pmPerson.Names);
            pmAttributes.AddRange(pmPerson.Genders);
            pmAttributes.AddRange(pmPerson.Events);  

            foreach (AttributeBase item1 in pmAttributes)
            {
                IDbFact velbelioFact = null;
                FactTypeID factTypeId = FactTypeID.None;
                if (item1 is Name)
                {
                    factTypeId = FactTypeID.Name;
                }
                else if (item1 is Gender)
                {
                    factTypeId = FactTypeID.Sex;
                }
                else if (item1 is PersonModel.Event)
                {
                    // Events take their fact type from mapFrom; attributes of any other kind keep
                    // None and are skipped below.
                    factTypeId = (FactTypeID)GetFactTypeIdfromPersonModel((item1 as PersonModel.Event).Type);
                }

                // Types mapped to 1000 or more, such as Residence, are not stored.
                if ((int)factTypeId >= 1000)
                {
                    continue;
                }

                // Relationship facts go back to the caller without being stored here and keep
                // their own UpdateState.
                if (FactTypeData.GetDefault(factTypeId).Info.HasFlag(FactTypeInfo.RelationshipFact))
                {
                    relationshipFacts.Add(item1 as Event);
                    continue;
                }

                // For an added person every attribute is forced to Add, since it has no facts yet;
                // otherwise each keeps its own state.
                item1.UpdateState = (pmPerson.UpdateState == UpdateStateEnum.Add ? UpdateStateEnum.Add : item1.UpdateState);

                if (item1.UpdateState != null && factTypeId != FactTypeID.None)
                {
                    switch (item1.UpdateState)
                    {
                        case UpdateStateEnum.Add:

                            // The person is saved right after the fact is created, before its data
                            // is filled and the fact saved.
                            velbelioFact = velbelioPerson.CreateFact(0, (int)factTypeId);
                            velbelioPerson.Save();
                            UpdateFactData(db, velbelioFact, item1);

                            //Get Preferred Fact for this person
                            if (velbelioPerson.GetFactPreferred((int)factTypeId) == null || item1.Priority == 1)
                            {
                                // The new fact becomes preferred when none exists for this type
                                // yet or when its Priority is 1; e.g. two names where the second
                                // has Priority 1 leave the second preferred.
                                velbelioPerson.SetFactPreferred(velbelioFact);
                            }

                            AttachCitationToFact(db, velbelioFact, item1.Evidence, _citationMap);
                            AttachMediaToFact();
                            velbelioFact.Save();

                            break;

                        case UpdateStateEnum.Change:
                            // Change and Remove read the attribute Id as a database fact id; a
                            // non-integer Id throws from GetFactId.
                            velbelioFact = db.DbFactManager.Get((int)GetFactId(item1.Id));
                            UpdateFactData(db, velbelioFact, item1);
                            AttachCitationToFact(db, velbelioFact, item1.Evidence, _citationMap);
                            AttachMediaToFact();
                            velbelioFact.Save();
                            break;

                        case UpdateStateEnum.Remove:
                            velbelioFact = db.DbFactManager.Get((int)GetFactId(item1.Id));
                            // Remove detaches the fact from the person's Facts collection; the
                            // save below persists it.
                            velbelioPerson.Facts.Remove(velbelioFact);
                            break;
                        default:
                            break;
                    }

                    // The person is saved again after each handled attribute.
                    velbelioPerson.Save();
                }
            }

            // Looked up again because the external record may have been recreated above.
            IDbPersonExternal thisPerson = db.DbPersonExternalManager.Get(db.DbPersonExternalManager.FindPersonExternal((int)ExternalDataProvider.FamilySearch, velbelioPerson.ID));
            if (thisPerson != null && pmPerson.OrdinanceStatus != null)
            {
                // The ordinance status is copied only when a FamilySearch record exists for this
                // person.
                thisPerson.Status = pmPerson.OrdinanceStatus;
                thisPerson.Save();
            }



            // Person-level evidence is attached to the preferred name fact, so it relies on the
            // name facts merged above.
            AttachCitationToFact(db, velbelioPerson.GetFactPreferred((int)FactTypeID.Name), pmPerson.Evidence, _citationMap);

            return ((PersonID)velbelioPerson.ID);

        }

        /// <summary>
        /// Map a PersonModel3 family relation modifier to the matching relationship nature code.
        /// </summary>
        /// <param name="modifier">PersonModel3 family relation modifier</param>
        /// <returns></returns>
        private Int32 GetRelationshipNatureFromPmRel(FamilyRelationModifierType modifier)
        {
            // Returns the mapped nature as an int; an unmapped modifier throws
            // KeyNotFoundException.
            return (int)_relModifierMap[modifier];

        }

        /// <summary>
        /// Get the FactId and throw an exceptioon if the id is not an Int string.
        /// </summary>
        /// <param name="pmItemId">PersonModel3 Item</param>
        /// <returns></returns>
        private FactID GetFactId(String pmItemId)
        {
            FactID factId = (FactID)(string)null;
            try
            {
                // Convert.ToInt32 returns 0 for a null string, while non-numeric text throws and
                // is rethrown below wrapped with an explanatory message.
                factId = (FactID)Convert.ToInt32(pmItemId);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Expecting an integer id that matches an VELBELIO FactId: {0}", factId), ex);
            }

            return factId;
        }

        #region not in use
        private void AttachMediaToFact()
        {
            return;
        } 
        #endregion

        /// <summary>
        /// Links each citation named by an evidence pointer to the fact and saves the fact after
        /// every link. Pointers with no GID, with a GID absent from citationMap, or whose mapped
        /// citation no longer exists are skipped, so evidence for removed citations is dropped.
        /// </summary>
        private static void AttachCitationToFact(IVelbelioDatabaseNext db, IDbFact fact, IEnumerable<EvidencePointer> evPointers, Dictionary<GID, int> citationMap)
        {
            //Get Citation with the matching GID
            foreach (EvidencePointer citationPointer in evPointers)
            {
                if (citationPointer.Gid == null)
                {
                    continue;
                }
                //Get VelbelioCitation
                if (citationMap.ContainsKey(citationPointer.Gid))
                {
                    IDbSource velbelioCitation = db.DbCitationManager.Get(citationMap[citationPointer.Gid]);
                    if (velbelioCitation == null)
                    {
                        continue;
                    }

                    //Add it
                    db.DbCitationLinkManager.AddSource(fact, velbelioCitation);
                    fact.Save();
                }
            }
        }

        /// <summary>
        /// Applies each citation's UpdateState and returns a map from citation GID to citation
        /// record id. Added and changed citations link to their master source through
        /// masterSourceMap, so a SourceGid that is set must be in that map or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<GID, int> ImportCitations(IVelbelioDatabaseNext db, Dictionary<GID, int> masterSourceMap, IEnumerable<Citation> citationList)
        {
            Dictionary<GID, int> citationMap = new Dictionary<GID, int>();
            foreach (Citation pmCitation in citationList)
            {
                if (pmCitation.UpdateState != null)
                {
                    IDbSource velbelioCitation = null;
                    switch (pmCitation.UpdateState.Value)
                    {
                        case UpdateStateEnum.Add:
                            velbelioCitation = db.DbCitationManager.CreateSource();
                            NewCitiatons.Add((SourceID)velbelioCitation.ID); 

                            // A citation without SourceGid is created with no master source.
                            if (pmCitation.SourceGid != null)
                            {
                                velbelioCitation.MasterSourceID = masterSourceMap[pmCitation.SourceGid];
                            }
                            UpdateSourceCitationData(velbelioCitation, pmCitation);
                            velbelioCitation.Save();
                            // Dictionary.Add throws if two citations share a GID.
                            citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
                            break;

                        case UpdateStateEnum.Change:
                            // Change expects the citation GID to convert to the existing record
                            // id.
                            velbelioCitation = db.DbCitationManager.Get(Convert.ToInt32(pmCitation.Gid));
                            UpdateSourceCitationData(velbelioCitation, pmCitation);
                            if (pmCitation.SourceGid != null)
                            {
                                velbelioCitation.MasterSourceID = masterSourceMap[pmCitation.SourceGid];
                            }
                            velbelioCitation.Save();
                            citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
                            break;

                        case UpdateStateEnum.Remove:
                            velbelioCitation = db.DbCitationManager.Get(Convert.ToInt32(pmCitation.Gid));
                            // Removed citations get no map entry, so evidence pointing at them is
                            // skipped later.
                            db.DbCitationManager.RemoveObject(velbelioCitation);
                            break;
                    }

                    //Raise event for Citation Processed
                    CitationProcessed.Raise(this, new VELBELIO.Shared.EventArgs<Tuple<SourceID, UpdateStateEnum>>(Tuple.Create((SourceID)velbelioCitation.ID, pmCitation.UpdateState.Value)));

                }
                else
                {
                    // Citations without an UpdateState are mapped only if their GID value is the
                    // integer id of an existing record; any failure, conversion errors included,
                    // is swallowed and the citation is left out.
                    int citationId = 0;

                    //When we which we were actually looking for HERE -- we're trying to attach a SourceTemplateType (SourceId) to
                    //an velbelio citaation, but of course the id isn't a GUID, so it won't transfer over because the GUID will throw an error.
                    //Better to make the guid a valid guid (or save like a template, as we do for this, and handle it in the input editor as "HasTemplate")
                    try
                    {
                        citationId = Convert.ToInt32(pmCitation.Gid.Value);
                        IDbSource velbelioCitation = db.DbCitationManager.Get(citationId);
                        if (velbelioCitation != null)
                        {
                            citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
                        }
                    }
                    catch
                    {}

                }
            }
            return citationMap;
        }

        /// <summary>
        /// Applies each source's UpdateState and returns a map from source GID to master source id
        /// for ImportCitations. Added and changed sources are mapped, removed ones are not, and
        /// sources without a state are mapped only when their GID converts to the id of an existing
        /// master source.
        /// </summary>
        public Dictionary<GID, int> ImportSources(IVelbelioDatabaseNext db, IEnumerable<CitationSource> sourceList)
        {
            Dictionary<GID, int> sourceMap = new Dictionary<GID, int>();
            foreach (CitationSource pmSource in sourceList)
            {
                IDbMasterSource velbelioSource = null;
                if (pmSource.UpdateState != null)
                {
                    switch (pmSource.UpdateState.Value)
                    {
                        case UpdateStateEnum.Add:
                            // The new master source is filled and saved before its id enters the
                            // map.
                            velbelioSource = db.DbMasterSourceManager.CreateMasterSource();
                            NewSources.Add((SourceID)velbelioSource.ID);
                            //No sourceId at the source level
                            UpdateMasterSourceData(velbelioSource, pmSource);
                            velbelioSource.Save();
                            // Dictionary.Add throws ArgumentException for duplicate source GIDs.
                            sourceMap.Add(pmSource.Gid, velbelioSource.ID);
                            break;

                        case UpdateStateEnum.Change:
                            velbelioSource = db.DbMasterSourceManager.Get(Convert.ToInt32(pmSource.Gid));
                            UpdateMasterSourceData(velbelioSource, pmSource);
                            velbelioSource.Save();
                            sourceMap.Add(pmSource.Gid, velbelioSource.ID);
                            break;

                        case UpdateStateEnum.Remove:
                            velbelioSource = db.DbMasterSourceManager.Get(Convert.ToInt32(pmSource.Gid));
                            // The removed source is still reported by SourceProcessed below.
                            db.DbMasterSourceManager.RemoveObject(velbelioSource);
                            break;
                    }

                    //Raise Event for Source Processed
                    SourceProcessed.Raise(this, new VELBELIO.Shared.EventArgs<Tuple<SourceID, UpdateStateEnum>>(Tuple.Create((SourceID)velbelioSource.ID, pmSource.UpdateState.Value)));
                }
                else
                {
                    int sourceId = 0;

                    //This Should probably not be the default behavior.  Most cases, if this is related to a system-defined source
                    //the person model guid should refer to the entry in the MasterSourceTemplate
                    try
                    {
                        // Any error in conversion or lookup is caught, leaving the source
                        // unmapped.
                        sourceId = Convert.ToInt32(pmSource.Gid);
                        velbelioSource = db.DbMasterSourceManager.Get(sourceId);
                        if (velbelioSource != null)
                        {
                            sourceMap.Add(pmSource.Gid, velbelioSource.ID);
                        }
                    }
                    catch
                    {}
                }
            }
            return sourceMap;
        }

        /// <summary>
        /// Copies the non-empty citation fields onto the record: Title to Comment, OtherInfo to
        /// PageNumber, WebAddress to its web link and Transcription to its note. Empty fields leave
        /// existing values untouched.
        /// </summary>
        private static void UpdateSourceCitationData(IDbSource velbelioCitation, Citation pmCitation)
        {
            //Most common mapping, Citiation elements to FM Citations.
            if (!string.IsNullOrEmpty(pmCitation.Title))
            {
                velbelioCitation.Comment = pmCitation.Title;
            }
            if (!string.IsNullOrEmpty(pmCitation.OtherInfo))
            {
                velbelioCitation.PageNumber = pmCitation.OtherInfo;
            }
            if (!string.IsNullOrEmpty(pmCitation.WebAddress))
            {
                // Reuses the single existing web link or creates one; SingleOrDefault throws if
                // the record already has more than one.
                IDbWebLink dbLink = velbelioCitation.WebLinks.SingleOrDefault();
                //Create a new webLink if we need one.
                if (dbLink == null)
                {
                    dbLink = velbelioCitation.CreateWebLink();
                }
                dbLink.Url = pmCitation.WebAddress;
            }
            if (!string.IsNullOrEmpty(pmCitation.Transcription))
            {

                // Likewise reuses the single note, throwing if there are several.
                IDbNote note = velbelioCitation.Notes.SingleOrDefault(); 
                    
                if (note == null)
                {
                    note = velbelioCitation.CreateNote();
                }
                    note.Text = pmCitation.Transcription;
            }
            // Saved here, and saved again by ImportCitations afterwards.
            velbelioCitation.Save();
        }

        //The reason for this particular "dependency mapping" (e.g. if (!string.Avoid...etc.) is that we want to keep the merges used across modules consistent.
        //The work to be able to attach the "source metadata" (like FromWhere data info" to the citiaiton, can be done elsewhere (like in the FsPerson graph loops)
        private static void UpdateMasterSourceData(IDbMasterSource velbelioMasterSource, CitationSource pmSource)
        {
            // Each field is copied only when the incoming value is non-empty, so an empty value
            // never clears a stored title, author, call number, comment or publisher field.
            if (!string.IsNullOrEmpty(pmSource.Title))
            {
                velbelioMasterSource.Title = pmSource.Title;
            }
            if (!string.IsNullOrEmpty(pmSource.Author))
            {
                velbelioMasterSource.Author = pmSource.Author;
            }
            if (!string.IsNullOrEmpty(pmSource.CallNumber))
            {
                velbelioMasterSource.CallNumber = pmSource.CallNumber;
            }
            if (!string.IsNullOrEmpty(pmSource.Note))
            {
                velbelioMasterSource.Comments = pmSource.Note;
            }
            if (!string.IsNullOrEmpty(pmSource.PublishDate))
            {
                velbelioMasterSource.PublishDate = pmSource.PublishDate;
            }
            if (!string.IsNullOrEmpty(pmSource.PublishLocation))
            {
                velbelioMasterSource.PublisherLocation = pmSource.PublishLocation;
            }
            if (!string.IsNullOrEmpty(pmSource.Publisher))
            {
                velbelioMasterSource.PublisherName = pmSource.Publisher;
            }

            velbelioMasterSource.Save();
        }

        /// <summary>
        /// Fills a fact from a name, gender or event by runtime type; any other attribute type
        /// leaves the fact unchanged.
        /// </summary>
        private static void UpdateFactData(IVelbelioDatabaseNext db, IDbFact fact, AttributeBase pmItem)
        {
            if (pmItem is Name)
            {
                UpdateNameData(fact, (pmItem as Name));
            }
            else if (pmItem is Gender)
            {
                UpdateSexData(fact, (pmItem as Gender));
            }
            else if (pmItem is PersonModel.Event)  //"PersonModel.Event" avoids conflict with MyClasses
            {
                UpdateEventData(db, fact, (pmItem as PersonModel.Event));
            }
        }


        /// <summary>
        /// Stores the given name, surname and suffix, encoded by PersonName.Encode, as the fact
        /// text; other name parts are not copied.
        /// </summary>
        private static void UpdateNameData(IDbFact velbelioNameFact, Name pmName)
        {
            velbelioNameFact.Text = PersonName.Encode(pmName.Given, pmName.Surname, pmName.Suffix);
        }

        /// <summary>
        /// Parses the gender value's text case-insensitively as a Sex name and stores the enum's
        /// integer value as the fact text.
        /// </summary>
        private static void UpdateSexData(IDbFact velbelioSexFact, Gender pmGender)
        {
            Sex sex = Sex.Unknown;
            Enum.TryParse(pmGender.Value.ToString(), true, out sex);
            velbelioSexFact.Text = Convert.ToString((int)sex);
        }

        /// <summary>
        /// Writes date, place, description and status from an event onto a fact; a null fact or
        /// event does nothing. The date is always overwritten, with an empty string when the event
        /// has none, while place, text and status change only when the event supplies them.
        /// </summary>
        private static void UpdateEventData(IVelbelioDatabaseNext db, IDbFact velbelioFact, PersonModel.Event pmEvent)
        {
            if (velbelioFact == null || pmEvent == null)
            {
                return;
            }

            //Start with a basic date.  Used if there are no normalized dates.
            velbelioFact.Date = GetPmDate(pmEvent);

            if (!string.IsNullOrEmpty(pmEvent.Place))
            {
                IDbPlace place = GetOrCreatePlace(db, pmEvent);
                velbelioFact.PlaceID = place.ID;
            }

            if (!string.IsNullOrEmpty(pmEvent.Description))
            {
                velbelioFact.Text = pmEvent.Description;
            }

            // The status comes from the event's Details under the key Status.
            string status = pmEvent.Details.GetValue("Status");
            if (!string.IsNullOrEmpty(status))
            {
                velbelioFact.Status = status;
            }
        }

        /// <summary>
        /// Returns the mapFrom value for the event type; a type not listed throws
        /// KeyNotFoundException.
        /// </summary>
        private Int32 GetFactTypeIdfromPersonModel(PersonModel.EventType eventType)
        {
            return mapFrom[eventType];
        }

        /// <summary>
        /// Finds or creates the database place for an event. It starts from the raw place text;
        /// when the first normalized place has a NutshellId component whose value is an integer
        /// known to PlaceAuthority, it switches to a place name built from that key and its
        /// coordinates with empty text. Any failure in that step keeps the raw text. The encoded
        /// name is looked up first, and a place is created only when none matches.
        /// </summary>
        private static IDbPlace GetOrCreatePlace(IVelbelioDatabaseNext db, PersonModel.Event pmEvent)
        {
            PlaceName placeName = new PlaceName(pmEvent.Place);
            if (pmEvent.NormalizedPlaces != null && pmEvent.NormalizedPlaces.Count > 0)
            {
                PlaceComponent pc = pmEvent.NormalizedPlaces[0].PlaceComponents.FirstOrDefault(pc1 => pc1.RepresentationType == PlaceRepresentationType.NutshellId);
                if (pc != null)
                {
                    int? placekey = null;
                    try
                    {
                        placekey = Convert.ToInt32(pc.Value);
                        IPlace authPlace = new PlaceAuthority().GetPlace(placekey.Value);
                        placeName = new PlaceName(string.Empty, placekey, authPlace.Latitude, authPlace.Longitude);
                    }
                    catch
                    {
                    }
                }
            }
            //NOTE: This is a workaround to take care of the situation in which the PlacenameComponents string and the place of the placeNames are inconsistent.
            //NutShell treats these as equivalent her, but if we just search on the GetPlaceName() of a new placeName, and if our two representations aren't equivalent
            //then we create multiple versions of the same place!
            return db.DbPlaceManager.GetPlace(placeName.EncodePlaceName()) ?? db.DbPlaceManager.CreatePlace(placeName);
        }

        /// <summary>
        /// Produces the encoded fact date for an event, choosing in order: the normalized year,
        /// month and day with no modifier; the literal text BIC as the BeforeIntendedConsultation
        /// keyword; the raw text parsed by DateAuth; and, if parsing throws, a date created
        /// directly from the raw text. An event with neither a normalized date nor date text yields
        /// an empty string.
        /// </summary>
        private static string GetPmDate(PersonModel.Event pmEvent)
        {
                if (pmEvent.NormalizedDate != null)
                {
                    MyFamily.Shared.Date pmDate = MyFamily.Shared.Date.CreateInstance(SDNDate.Encode(pmEvent.NormalizedDate.Year, pmEvent.NormalizedDate.Month, pmEvent.NormalizedDate.Day, DateModifier.none));
                    return VELBELIO.Data.DB.DateExtensions.EncodeDate(pmDate);
                }
                else if (!string.IsNullOrEmpty(pmEvent.Date))
                {
                    if (pmEvent.Date.Equals("BIC"))
                    {
                        return VELBELIO.Data.DB.DateExtensions.EncodeDate(new KeywordDate(DateKeyword.BeforeIntendedConsultation));
                    }
                    else
                    {
                        try
                        {
                            var date = DateAuth.ParseDate(pmEvent.Date);
                            // The parsed value is cast through object to MyFamily.Shared.Date; a
                            // value of another type throws InvalidCastException, which the catch
                            // below also handles.
                            return VELBELIO.Data.DB.DateExtensions.EncodeDate((MyFamily.Shared.Date)(object)date);
                        }
                        catch
                        {
                            return VELBELIO.Data.DB.DateExtensions.EncodeDate(MyFamily.Shared.Date.CreateInstance(pmEvent.Date));
                        }
                    }
                }
                else
                {
                    return string.Empty;
                }
        }
        
        #endregion //Private Methods
    }
}
