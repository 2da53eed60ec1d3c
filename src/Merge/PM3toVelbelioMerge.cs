/*
 * Merges a person-model container of sources, citations, persons and family relations into the
 * local database, choosing insert, update or delete from each item's UpdateState and skipping
 * items that have none. MergeContainer runs the steps in a fixed order: sources, then citations,
 * then persons and their name, gender and event facts, then three family-relation passes, then
 * relationship facts, and last a cleanup of relationships that have a zero person id and no linked
 * data. Dictionaries that map container ids to database keys are rebuilt at the start of each
 * merge, and every later step reads them. ImportContainer marks the whole container New, merges
 * it, and then sets the home and current person. Events report each processed object, and the New*
 * lists collect the ids of created records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ancestry.PersonModel;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using VELBELIO.Services.Contracts;
using VELBELIO.Services.FamilySearch;
using TaldaTor.Shared;
using TaldaTor.Shared.ExtensionClasses;
using TaldaTor.Shared.Interfaces;
using PlaceName = TaldaTor.Shared.PlaceName;
using Sex = TaldaTor.Shared.Interfaces.Sex;

namespace VELBELIO.Data.NextDB.Merge
{
	/// <summary>
	/// The maps below are replaced at the start of every MergeContainer call. The New* lists are
	/// filled in the constructor and are never cleared, so repeated merges on one instance keep
	/// adding to them.
	/// </summary>
	public class PM3toVelbelioMerge
	{
		/// <summary>
		/// One shared parser for text dates. Only GetPmDate reads it.
		/// </summary>
		private static readonly DateAuthority DateAuth = new DateAuthority();

		/// <summary>
		/// Sentinel fact type id for event types that have no database fact type. MergePerson skips
		/// any fact whose type id is this value or higher.
		/// </summary>
		private const int UnmappedFactTypeId = 1000;

		/// <summary>
		/// Maps a source GID to the master-source primary key. ImportSources builds it, and
		/// ImportCitations reads it to set MasterSourceID.
		/// </summary>
		private Dictionary<GID, int> _sourceMap;
		/// <summary>
		/// Maps a citation GID to the citation primary key. AttachCitationToFact uses it to resolve
		/// evidence pointers; GIDs that are missing from it are skipped.
		/// </summary>
		private Dictionary<GID, int> _citationMap;
		/// <summary>
		/// Maps a person GID to the database person id. It is first seeded with each GID parsed as
		/// an int, and MergePerson replaces that value with the created id for New persons.
		/// </summary>
		private Dictionary<GID, int> _personMap;
		/// <summary>
		/// Maps the key "person1Id|person2Id" to a relationship id. The key depends on order, so
		/// "3|7" and "7|3" are different entries. A 0 on one side means that parent is absent.
		/// </summary>
		private Dictionary<string, int> _relationshipMap;
		/// <summary>
		/// Maps the key "relationshipId|childPersonId" to a child-relationship id. It only holds
		/// links created during this merge, and it stops HandleChildRel from linking the same child
		/// to the same couple twice.
		/// </summary>
		private Dictionary<string, int> _childRelationshipMap;
		/// <summary>
		/// Maps a database person id to the events that were held back because their fact type is a
		/// relationship fact. MergeRelationshipFacts consumes them after all relationships exist.
		/// </summary>
		private Dictionary<int, List<Event>> _allRelationshipFacts;

		public PM3toVelbelioMerge()
		{
			NewPersons = new List<PersonID>();
			NewRelationships = new List<RelationshipID>();
			NewSources = new List<SourceID>();
			NewCitiatons = new List<SourceID>();
			NewMedia = new List<MediaID>();
		}

		public List<PersonID> NewPersons { get; set; }

		public List<RelationshipID> NewRelationships { get; set; }

		public List<SourceID> NewSources { get; set; }

		public List<SourceID> NewCitiatons { get; set; }

		public List<MediaID> NewMedia { get; set; }

		/// <summary>
		/// Convert.ToInt32 on the identifier string throws FormatException for non-numeric text and
		/// OverflowException outside the Int32 range, and it returns 0 for null. MergeContainer
		/// runs every person GID through this, New persons included.
		/// </summary>
		private int ConvertPersonGidToInt(GID Gid)
		{
			return Convert.ToInt32(Gid.Identifier);
		}

		/// <summary>
		/// Each event carries the database id and the UpdateState that was applied to it.
		/// </summary>
		public event EventHandler<EventArgs<Tuple<PersonID, UpdateStateEnum>>> PersonProcessed;

		public event EventHandler<EventArgs<Tuple<RelationshipID, UpdateStateEnum>>> RelationshipProcessed;

		public event EventHandler<EventArgs<Tuple<SourceID, UpdateStateEnum>>> SourceProcessed;

		public event EventHandler<EventArgs<Tuple<SourceID, UpdateStateEnum>>> CitationProcessed;

		public event EventHandler<EventArgs<Tuple<MediaID, UpdateStateEnum>>> MediaProcessed;

		/// <summary>
		/// Translates family-relation modifiers to stored relationship natures. Possible and the
		/// enum's default value both resolve to Unknown. A modifier that is not listed throws
		/// KeyNotFoundException in GetRelationshipNatureFromPmRel.
		/// </summary>
		private readonly Dictionary<FamilyRelationModifierType, RelationshipNature> _relModifierMap =
			new Dictionary<FamilyRelationModifierType, RelationshipNature>
			{
				{FamilyRelationModifierType.Adoptive, RelationshipNature.Adoptive},
				{FamilyRelationModifierType.Biological, RelationshipNature.Biological},
				{FamilyRelationModifierType.Foster, RelationshipNature.Foster},
				{FamilyRelationModifierType.GestationalSurrogate, RelationshipNature.GestationalSurrogate},
				{FamilyRelationModifierType.GuardianLegal, RelationshipNature.GuardianLegal},
				{FamilyRelationModifierType.Step, RelationshipNature.Step},
				{FamilyRelationModifierType.StepFoster, RelationshipNature.StepFoster},
				{FamilyRelationModifierType.Unknown, RelationshipNature.Unknown},
				{FamilyRelationModifierType.Adopted, RelationshipNature.Adopted},
				{FamilyRelationModifierType.Venture, RelationshipNature.Venture},
				{FamilyRelationModifierType.StepGuardian, RelationshipNature.StepGuardian},
				{FamilyRelationModifierType.Guardian, RelationshipNature.Guardian},
				{FamilyRelationModifierType.StepAdopted, RelationshipNature.StepAdopted},
				{FamilyRelationModifierType.Possible, RelationshipNature.Unknown},
				{default(FamilyRelationModifierType), RelationshipNature.Unknown},
			};

		/// <summary>
		/// Translates person-model event types to fact type ids. Entries set to UnmappedFactTypeId
		/// have no fact type and are skipped by MergePerson. GetFactTypeIdfromPersonModel throws
		/// KeyNotFoundException for any EventType that is not listed here.
		/// </summary>
		private readonly Dictionary<EventType, int> mapFrom = new Dictionary<EventType, int>
		{
			{(EventType) 1, 49},
			{(EventType) 2, 5},
			{(EventType) 3, 66},
			{(EventType) 4, 46},
			{(EventType) 5, 6},
			{(EventType) 6, 86},
			{(EventType) 7, 7},
			{(EventType) 8, 8},
			{(EventType) 9, 9},
			{(EventType) 10, 11},
			{(EventType) 11, 2},
			{(EventType) 12, 12},
			{(EventType) 13, 13},
			{(EventType) 14, 14},
			{(EventType) 15, 57},
			{(EventType) 16, 15},
			{(EventType) 17, 16},
			{(EventType) 18, 17},
			{(EventType) 19, UnmappedFactTypeId},
			{(EventType) 20, 18},
			{(EventType) 21, 19},
			{(EventType) 22, 20},
			{(EventType) 23, UnmappedFactTypeId},
			{(EventType) 24, 3},
			{(EventType) 25, 21},
			{(EventType) 26, 87},
			{(EventType) 27, 83},
			{(EventType) 28, 89},
			{(EventType) 29, 22},
			{(EventType) 30, 81},
			{(EventType) 31, 59},
			{(EventType) 32, 23},
			{(EventType) 33, 24},
			{(EventType) 34, 50},
			{(EventType) 35, 25},
			{(EventType) 36, 26},
			{(EventType) 37, 27},
			{(EventType) 38, 28},
			{(EventType) 39, 29},
			{(EventType) 40, (int) FactTypeID.Identity},
			{(EventType) 41, 30},
			{(EventType) 42, 31},
			{(EventType) 43, 32},
			{(EventType) 44, 55},
			{(EventType) 45, 33},
			{(EventType) 46, 88},
			{(EventType) 47, 4},
			{(EventType) 48, 77},
			{(EventType) 49, 76},
			{(EventType) 50, 75},
			{(EventType) 51, 78},
			{(EventType) 52, 58},
			{(EventType) 53, 34},
			{(EventType) 54, 54},
			{(EventType) 55, 35},
			{(EventType) 56, 65},
			{(EventType) 57, 60},
			{(EventType) 58, 38},
			{(EventType) 59, 61},
			{(EventType) 60, 91},
			{(EventType) 61, 39},
			{(EventType) 62, 90},
			{(EventType) 63, 52},
			{(EventType) 64, UnmappedFactTypeId},
			{(EventType) 65, UnmappedFactTypeId},
			{(EventType) 66, UnmappedFactTypeId},
			{(EventType) 67, UnmappedFactTypeId},
			{(EventType) 68, 40},
			{(EventType) 69, 41},
			{(EventType) 70, UnmappedFactTypeId},
			{(EventType) 71, UnmappedFactTypeId},
			{(EventType) 72, 62},
			{(EventType) 73, 67},
			{(EventType) 74, 42},
			{(EventType) 75, 43},
			{(EventType) 76, 74},
			{(EventType) 77, 44},
			{(EventType) 78, 82},
			{(EventType) 79, 47},
			{(EventType) 0, UnmappedFactTypeId},
			{(EventType) 80, UnmappedFactTypeId},
			{(EventType) 81, UnmappedFactTypeId},
			{(EventType) 82, 51},
			{(EventType) 83, UnmappedFactTypeId},
			{(EventType) 84, 56},
			{(EventType) 85, 45},
		};

		// Notes:  Save off people with data in the UpdateState field.  Note that we have to track
		// our own reference IDs when we override them with UpdateState == New.

		public void ImportContainer(IVelbelioDatabaseNext db, Container pmContainer)
		{
			// Forces every citation, source, person, family relation, event and media item to New,
			// so the whole container is inserted as fresh records whatever state it arrived with.
			// Names and genders are not marked here, but MergePerson promotes every fact of a New
			// person to New.
			foreach (Citation citation in pmContainer.Citations)
			{
				citation.UpdateState = UpdateStateEnum.New;
			}
			foreach (CitationSource source in pmContainer.Sources)
			{
				source.UpdateState = UpdateStateEnum.New;
			}
			foreach (Person person in pmContainer.Persons)
			{
				person.UpdateState = UpdateStateEnum.New;
				foreach (FamilyRelation rel in person.Family)
				{
					rel.UpdateState = UpdateStateEnum.New;
				}
				foreach (Event ev in person.Events)
				{
					ev.UpdateState = UpdateStateEnum.New;
				}
			}
			foreach (Media media in pmContainer.Media)
			{
				media.UpdateState = UpdateStateEnum.New;
			}

			MergeContainer(db, pmContainer);
			// The first person is the fallback home person. This throws if the container has no
			// persons.
			GID homePersonGid = pmContainer.Persons[0].Gid;
			// When the container has a tree with members, the first member's root person becomes
			// the home person instead.
			if (pmContainer.Trees.Count > 0 && pmContainer.Trees[0].Members.Count > 0)
			{
				homePersonGid = pmContainer.Trees[0].Members[0].RootPersonGid;
			}
			// After the merge, _personMap holds the newly created database id for New persons,
			// because MergePerson rewrote their entries.
			int homePersonId = _personMap[homePersonGid];
			db.DbSettingsManager.HomePerson = homePersonId;
			db.DbSettingsManager.CurrentPerson = homePersonId;
		}

		public void MergeContainer(IVelbelioDatabaseNext db, Container pmContainer)
		{
			// Sources are imported first because ImportCitations resolves each citation's master
			// source through this map.
			_sourceMap = ImportSources(db, pmContainer.Sources);
			_citationMap = ImportCitations(db, _sourceMap, pmContainer.Citations);
			// The person and relationship maps are reset here, so no state carries over from an
			// earlier merge on the same instance.
			_personMap = new Dictionary<GID, int>();
			_relationshipMap = new Dictionary<string, int>();
			_childRelationshipMap = new Dictionary<string, int>();

			// Build map of all relationships
			foreach (IDbRelationship rel in db.DbRelationshipManager.GetAll())
			{
				// Relationships with no person on either side are left out of the pair map.
				if (rel.Person1ID == 0 && rel.Person2ID == 0)
				{
					continue;
				}

				string relMapKey = CreateRelMapKey(rel.Person1ID, rel.Person2ID);
				// If several existing relationships share the same ordered pair of persons, only
				// the first one found is mapped.
				if (!_relationshipMap.ContainsKey(relMapKey))
				{
					_relationshipMap.Add(relMapKey, rel.ID);
				}
			}

			// Add all the people to VELBELIO
			foreach (Person person in pmContainer.Persons)
			{
				// Dictionary.Add throws ArgumentException if two persons in the container share a
				// GID.
				_personMap.Add(person.Gid, ConvertPersonGidToInt(person.Gid));
			}
			_allRelationshipFacts = new Dictionary<int, List<Event>>();
			// Merge the people into velbeLio
			foreach (FsPerson pmPerson in pmContainer.Persons)
			{
				List<Event> relationshipFacts = new List<Event>();
				// MergePerson can overwrite this person's entry in _personMap. Every relation pass
				// below runs after it, so those passes see the final database ids.
				PersonID newId = MergePerson(db, pmPerson, out relationshipFacts);
				// fire event only for modified or created objects
				if (pmPerson.UpdateState.HasValue)
				{
					PersonProcessed.Raise(this,
						new EventArgs<Tuple<PersonID, UpdateStateEnum>>(Tuple.Create(newId, pmPerson.UpdateState.Value)));
				}
				if (relationshipFacts.Count > 0)
				{
					// Held-back relationship facts are keyed by the person's final database id.
					// Add throws if two persons end up with the same id.
					_allRelationshipFacts.Add(_personMap[pmPerson.Gid],
						relationshipFacts);
				}
			}
			// Split the family relationships into childrens' parents, spouses, and parents' children connections
			// Merge the childrens' parent connections into VELBELIO
			Dictionary<int, IEnumerable<FamilyRelation>> childrensParentZeroOrTwo =
				pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => (from f in person.Family
					where f.Type == FamilyRelationType.Child
					      || f.Type == FamilyRelationType.Adopted
					select f));
			// The per-person filtered relation sets are lazy queries, evaluated inside
			// MergeRelationships. Child and adopted links run first so that couple relationships
			// are registered in _relationshipMap before the father/mother pass attaches children
			// to them.
			MergeRelationships(db, childrensParentZeroOrTwo);
			// Merge the spouses into VELBELIO
			Dictionary<int, IEnumerable<FamilyRelation>> SpouseConnections =
				pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => (from f in person.Family
					where f.Type == FamilyRelationType.Spouse
					select f));
			MergeRelationships(db, SpouseConnections);
			// Merge the parents' children connections into VELBELIO
			Dictionary<int, IEnumerable<FamilyRelation>> parentsChildrenConnections =
				pmContainer.Persons.ToDictionary(person => _personMap[person.Gid], person => (from f in person.Family
					where f.Type == FamilyRelationType.Father
					      || f.Type == FamilyRelationType.Mother
					select f));
			// The father/mother pass pairs each parent relation with the other parent and creates
			// child links through HandleChildRel.
			MergeRelationships(db, parentsChildrenConnections);
			// Relationship facts run only after all relation passes, because they attach to
			// relationships already present on the person.
			MergeRelationshipFacts(db);

			// The cleanup comes last because HandleChildRel may have created single-parent
			// relationships that nothing ended up using.
			CleanUnknownRelationships(db);
		}

		private void MergeRelationshipFacts(IVelbelioDatabaseNext db)
		{
			foreach (KeyValuePair<int, List<Event>> kvp in _allRelationshipFacts)
			{
				// kvp.Key is the person's final database id, taken from _personMap.
				IDbPerson person = db.DbPersonManager.Get(kvp.Key);
				foreach (Event rffact in kvp.Value)
				{
					// Facts with no target, or with a target outside this container, cannot be
					// placed on a relationship and are skipped.
					if (rffact.TargetGid == null || !_personMap.ContainsKey(rffact.TargetGid))
					{
						continue;
					}

					IDbPerson targetPerson = db.DbPersonManager.Get(_personMap[rffact.TargetGid]);
					// Uses the person's first relationship that has the target on either side. If
					// none exists, the fact is dropped.
					IDbRelationship rel = person.Relationships.FirstOrDefault(r =>
						r.Person1ID == targetPerson.ID || r.Person2ID == targetPerson.ID);
					if (rel == null)
					{
						continue;
					}

					IDbFact fact = null;
					FactTypeID type = FactTypeID.None;
					type = (FactTypeID) GetFactTypeIdfromPersonModel(rffact.Type);
					// Facts with no UpdateState are unchanged, so there is nothing to write.
					if (rffact.UpdateState == null || type == FactTypeID.None)
					{
						continue;
					}
					switch (rffact.UpdateState)
					{
						case UpdateStateEnum.New:
							// The relationship is saved before the fact data is filled in. The
							// fact becomes preferred when the relationship has no preferred fact
							// of this type yet, or when the incoming priority is 1.
							fact = rel.CreateFact(0, (int) type);
							rel.Save();
							UpdateFactData(db, fact, rffact);
							if (rel.GetFactPreferred((int) type) == null
							    || (rffact.Priority.HasValue && rffact.Priority == 1))
							{
								rel.SetFactPreferred(fact);
							}
							AttachCitationToFact(db, fact, rffact.Evidence, _citationMap);
							AttachMediaToFact();
							fact.Save();
							break;
						case UpdateStateEnum.Modified:
							// A Modified fact without an id cannot be located and is ignored.
							// GetFactId throws if the id is not an integer.
							if (rffact.Id == null)
							{
								break;
							}
							fact = db.DbFactManager.Get((int) GetFactId(rffact.Id));
							UpdateFactData(db, fact, rffact);
							AttachCitationToFact(db, fact, rffact.Evidence, _citationMap);
							AttachMediaToFact();
							fact.Save();
							break;
						case UpdateStateEnum.Deleted:
							if (rffact.Id != null)
							{
								fact = db.DbFactManager.Get((int) GetFactId(rffact.Id));
								// Deletion only removes the fact from the relationship's Facts
								// collection.
								rel.Facts.Remove(fact);
							}
							break;
					}
					// The relationship is saved on every pass through the switch, whichever case
					// ran.
					rel.Save();
				}
			}
		}

		private void MergeRelationships(IVelbelioDatabaseNext db,
			Dictionary<int, IEnumerable<FamilyRelation>> familyRelations)
		{
			foreach (KeyValuePair<int, IEnumerable<FamilyRelation>> kvp in familyRelations)
			{
				foreach (FamilyRelation rel in kvp.Value)
				{
					// A failure on one relation is wrapped with its message and rethrown, so the
					// caller sees that the merge did not complete.
					try
					{
						// Relations without an UpdateState came from the database unchanged.
						if (!rel.UpdateState.HasValue) // No updates, skip to next item
						{
							continue;
						}
						IDbPerson person = db.DbPersonManager.Get(kvp.Key);
						// The target GID must be in _personMap, or KeyNotFoundException is thrown
						// and then wrapped by the catch below.
						IDbPerson relatedPerson = db.DbPersonManager.Get(_personMap[rel.TargetGid]);
						IDbRelationship relship = null;
						switch (rel.Type)
						{
							case FamilyRelationType.Child:
							case FamilyRelationType.Adopted:
								IDbPerson rp1, rp2;
								// Sets the pair order. For Adopted, this person is Person1. For
								// Child, the related person is Person1 and this person Person2.
								// For example, person 5 with a Child relation to person 9 gives
								// the key "9|5".
								if (rel.Type == FamilyRelationType.Adopted)
								{
									rp1 = person;
									rp2 = relatedPerson;
								}
								else
								{
									rp1 = relatedPerson;
									rp2 = person;
								}
								string mapKey = CreateRelMapKey(rp1.ID, rp2.ID);
								switch (rel.UpdateState.Value)
								{
									case UpdateStateEnum.New:
										// If the pair already exists, only the
										// preferred-relationship pointers are filled in. The
										// continue skips creating a record and skips the event
										// below.
										if (_relationshipMap.ContainsKey(mapKey))
										{
											if ((rel.Priority.HasValue && rel.Priority == 1) || person.PreferredRelationshipId == 0)
											{
												person.PreferredRelationshipId = _relationshipMap[mapKey];
											}
											if (relatedPerson.PreferredRelationshipId == 0)
											{
												relatedPerson.PreferredRelationshipId = _relationshipMap[mapKey];
											}
											continue;
										}
										// A new pair gets a relationship with Status 1 and a
										// nature from the modifier. It is registered in the map so
										// that later relations for the same pair reuse it.
										relship = db.DbRelationshipManager.CreateRelationship(rp1, rp2);
										NewRelationships.Add(relship.ID);
										relship.Nature = GetRelationshipNatureFromPmRel(rel.Modifier);
										relship.Status = 1;
										relship.Save();
										_relationshipMap.Add(mapKey, relship.ID);
										if ((rel.Priority.HasValue && rel.Priority == 1)
										    || person.PreferredRelationshipId == 0)
										{
											person.PreferredRelationshipId = relship.ID;
										}
										// The related person's preferred relationship is replaced
										// when it cannot be found or when one of its sides is 0.
										IDbRelationship prefxRel = db.DbRelationshipManager.Get(relatedPerson.PreferredRelationshipId);
										if (prefxRel == null || prefxRel.Person1ID == 0 || prefxRel.Person2ID == 0)
										{
											relatedPerson.PreferredRelationshipId = relship.ID;
										}
										break;
									case UpdateStateEnum.Modified:
										// When the pair is already mapped, this relation is
										// skipped. Otherwise the existing record is loaded by
										// rel.Id parsed as an int.
										if (_relationshipMap.ContainsKey(mapKey))
										{
											continue;
										}
										relship =
											db.DbRelationshipManager.Get(Convert.ToInt32(rel.Id));
										relship.Person1ID = rp1 == null ? 0 : rp1.ID;
										relship.Person2ID = rp2 == null ? 0 : rp2.ID;
										relship.Nature = GetRelationshipNatureFromPmRel(rel.Modifier);
										_relationshipMap.Add(mapKey, relship.ID);
										if ((rel.Priority.HasValue && rel.Priority == 1)
										    || person.PreferredRelationshipId == 0)
										{
											// This person's preference is set through
											// SetPreferredRelationship. The related person only
											// gets a plain id assignment, and only when it has no
											// preference yet.
											person.SetPreferredRelationship(relship, null);
										}
										if (relatedPerson.PreferredRelationshipId == 0)
										{
											relatedPerson.PreferredRelationshipId = relship.ID;
										}
										relship.Save();
										break;
									case UpdateStateEnum.Deleted:
										relship =
											db.DbRelationshipManager.Get(Convert.ToInt32(rel.Id));
										db.DbRelationshipManager.RemoveObject(relship);
										break;
								}
								// Reports the relationship id together with the state that was
								// applied.
								RelationshipProcessed.Raise(this,
									new EventArgs<Tuple<RelationshipID, UpdateStateEnum>>(
										Tuple.Create((RelationshipID) relship.ID, rel.UpdateState.Value)));
								break;
							case FamilyRelationType.Father:
							case FamilyRelationType.Mother:
								// Every father is paired with every mother in the same person's
								// family list. With fathers F1 and F2 and mother M, the father
								// iterations call (F1,M) and (F2,M), and the mother iteration
								// calls (F1,M) and (F2,M) again. The _childRelationshipMap check
								// in HandleChildRel stops the repeated pairs.
								if (rel.Type == FamilyRelationType.Father)
                                {
                                    List<FamilyRelation> mothers = kvp.Value.Where(fr => fr.Type == FamilyRelationType.Mother)
                                        .ToList();
                                    // With no mother listed, the child is linked to a father-only
                                    // relationship keyed "F|0".
                                    if (mothers.Count == 0)
                                    {
										// Ancestry.com doesn't track/blocks(?) duplicate relationships, resulting in this orphan Child Relationship
                                        HandleChildRel(db, person, rel, null);
                                    }
                                    else
                                    {
                                        foreach (FamilyRelation mother in mothers)
                                        {
                                            HandleChildRel(db, person, rel, mother);
                                        }
                                    }
                                }
                                if (rel.Type == FamilyRelationType.Mother)
                                {
                                    List<FamilyRelation> fathers = kvp.Value.Where(fr => fr.Type == FamilyRelationType.Father)
                                        .ToList();
                                    // With no father listed, the child is linked to a mother-only
                                    // relationship keyed "0|M".
                                    if (fathers.Count == 0)
                                    {
                                        HandleChildRel(db, person, null, rel);
                                    }
                                    else
                                    {
                                        foreach (FamilyRelation father in fathers)
                                        {
                                            HandleChildRel(db, person, father, rel);
                                        }
                                    }
                                }
                                break;
						}
					}
					catch (Exception ex)
					{
						// The original exception is kept as InnerException. Any failure stops the
						// whole merge at this relation.
						throw new Exception(string.Format("Error merging relationships: {0}", ex.Message), ex);
					}
				}
			}
		}

		private void CleanUnknownRelationships(IVelbelioDatabaseNext db)
		{
			// Clean up the temporarily-unknown relationships we caused
			if (db == null || !_relationshipMap.Any())
			{
				return;
			}

			foreach (KeyValuePair<string, int> kvp in _relationshipMap)
			{
				// Keys have the form "id1|id2". Anything that does not split into exactly two
				// parts is ignored.
				string[] parts = kvp.Key.Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Count() != 2)
				{
					continue;
				}

				// Only relationships with a 0 on one side are considered, which are the
				// single-parent couples created by HandleChildRel.
				if (parts[0] != "0" && parts[1] != "0")
				{
					continue;
				}

				IDbRelationship rel = db.DbRelationshipManager.Get(kvp.Value);
				if (rel == null)
				{
					continue;
				}

				// A relationship with any source link, child link, fact, media file, note or
				// preferred fact is kept. Only completely empty ones are removed.
				if (rel.AssociatedSourceLinks != null && rel.AssociatedSourceLinks.Any())
				{
					continue;
				}
				if (rel.ChildRelationships != null && rel.ChildRelationships.Any())
				{
					continue;
				}
				if (rel.Facts != null && rel.Facts.Any())
				{
					continue;
				}
				if (rel.MediaFiles != null && rel.MediaFiles.Any())
				{
					continue;
				}
				if (rel.Notes != null && rel.Notes.Any())
				{
					continue;
				}
				if (rel.PreferredFacts != null && rel.PreferredFacts.Any())
				{
					continue;
				}

				db.DbRelationshipManager.RemoveObject(rel);
			}
		}

		private string CreateRelMapKey(FamilyRelation rel1, FamilyRelation rel2)
		{
			// A null relation contributes 0. A father-only pair gives "F|0" and a mother-only pair
			// gives "0|M", where F and M are database person ids.
			int p1Id = 0;
			int p2Id = 0;
			if (rel1 != null)
			{
				p1Id = _personMap[rel1.TargetGid];
			}
			if (rel2 != null)
			{
				p2Id = _personMap[rel2.TargetGid];
			}

			return CreateRelMapKey(p1Id, p2Id);
		}

		private string CreateRelMapKey(int id1, int id2)
		{
			// This format is split on '|' by CleanUnknownRelationships, so both must agree.
			return $"{id1}|{id2}";
		}

		private void HandleChildRel(IVelbelioDatabaseNext db, IDbPerson person, FamilyRelation rel1,
			FamilyRelation rel2)
		{
            IDbRelationship relship = null;
			// The father's relation, or the mother's when there is no father, decides the state,
			// id and priority used for the child link.
			FamilyRelation pmRel = (rel1 ?? rel2);
			var relKey = CreateRelMapKey(rel1, rel2);
            // For a single-parent pair, the couple relationship with a null person is created on
            // first use and registered, even if the relation itself is unchanged.
            if (rel1 == null || rel2 == null)
            {
                // in one of these two family relation parents is None, ensure the relationship exists
                if (!_relationshipMap.ContainsKey(relKey))
                {
                    var person1 = rel1 == null ? null : db.DbPersonManager.Get(_personMap[rel1.TargetGid]);
                    var person2 = rel2 == null ? null : db.DbPersonManager.Get(_personMap[rel2.TargetGid]);
					relship = db.DbRelationshipManager.CreateRelationship(person1, person2);
                    RelationshipProcessed.Raise(this,
	                    new EventArgs<Tuple<RelationshipID, UpdateStateEnum>>(
		                    Tuple.Create((RelationshipID) relship.ID, UpdateStateEnum.New)));
                    NewRelationships.Add(relship.ID);
                    _relationshipMap.Add(relKey, relship.ID);
                }
            }

            // When both parents are given but no couple relationship is mapped, nothing is linked.
            if (!_relationshipMap.ContainsKey(relKey))
			{
				// Either something inconsistent or an update
				return;
			}

            if (!pmRel.UpdateState.HasValue)
            {
				// Loaded from database, no changes
                return;
            }

			// The couple relationship comes from the map that the child/adopted pass or the branch
			// above filled in.
			relship = db.DbRelationshipManager.Get(_relationshipMap[relKey]);
			string childRelKey =
				CreateRelMapKey(relship.ID, person.ID);
			// Prevents a second link of the same child to the same couple within this merge.
			if (_childRelationshipMap.ContainsKey(childRelKey))
			{
				// already have this relationship
				return;
			}

			IDbChildRelationship childRel = null;
			switch (pmRel.UpdateState.Value)
			{
				case UpdateStateEnum.New:
                    childRel = relship.CreateChildRelationship(person);
					childRel.Save();
					// The link is registered before its natures and preferred flag are set.
					_childRelationshipMap.Add(CreateRelMapKey(relship.ID, person.ID), childRel.ID);

                    // Nature1 comes from the father's modifier and Nature2 from the mother's.
                    if (rel1 != null)
					{
						childRel.Nature1 = GetRelationshipNatureFromPmRel(rel1.Modifier);
					}
					if (rel2 != null)
					{
						childRel.Nature2 = GetRelationshipNatureFromPmRel(rel2.Modifier);
					}

                    // When both parents carry priority 1, the current preferred child relationship
                    // loses its preferred flag; the record itself stays.
                    if (person.PreferredChildRelationshipId != 0 && rel1 != null && rel2 != null)
                    {
						// if both relations have top priority, reset PreferredChildRelationship so that both should be preferred
						if (rel1.Priority.HasValue && rel2.Priority.HasValue && rel1.Priority.Value == 1 && rel2.Priority.Value == 1)
                        {
                            var oldPref = db.DbChildRelationshipManager.Get(person.PreferredChildRelationshipId);
                            if (oldPref != null)
                            {
                                oldPref.Preferred = false;
                                oldPref.Save();
                            }
                            person.PreferredChildRelationshipId = 0;
                        }
                    }
                    // An existing preferred child link whose couple has both person ids 0 is no
                    // longer honoured. The && binds first, so this reads as null, or both sides
                    // zero.
                    if (person.PreferredChildRelationshipId != 0)
					{
						var prefxRel = db.DbChildRelationshipManager.Get(person.PreferredChildRelationshipId);
						if (prefxRel == null || prefxRel.Relationship.Person1ID == 0 && prefxRel.Relationship.Person2ID == 0)
                        {
							person.PreferredChildRelationshipId = 0;
						}
					}
					// The new link is preferred only when no preferred link remains and this
					// relation has priority 1. For example, if the current preferred link is valid
					// and the priorities are 1 and 2, it stays and the new link is not preferred.
					// If both priorities are 1, it was reset above and the new link becomes
					// preferred.
					childRel.Preferred = (person.PreferredChildRelationshipId == 0) && (pmRel.Priority.HasValue && pmRel.Priority.Value == 1);

					childRel.Save();

					break;
				case UpdateStateEnum.Modified:
					// pmRel.Id must parse as an int. A link that cannot be found is left alone.
					childRel = db.DbChildRelationshipManager.Get(Convert.ToInt32(pmRel.Id));
					if (childRel == null)
					{
						break;
					}

					if (rel1 != null)
                    {
						childRel.Nature1 = GetRelationshipNatureFromPmRel(rel1.Modifier);
					}
					if (rel2 != null)
                    {
						childRel.Nature2 = GetRelationshipNatureFromPmRel(rel2.Modifier);
					}
					childRel.Preferred = (person.PreferredChildRelationshipId == 0) && (pmRel.Priority.HasValue && pmRel.Priority.Value == 1);
					childRel.Save();

					break;
				case UpdateStateEnum.Deleted:
					// Looks up the child link by the relation's id before deciding whether to
					// remove it.
					childRel = db.DbChildRelationshipManager.Get(Convert.ToInt32(pmRel.Id));
					// The child record is removed when there is no mother, or when her relation
					// is also Deleted.
					if (rel2 == null || rel2.UpdateState == UpdateStateEnum.Deleted)
					{
					    db.DbChildRelationshipManager.RemoveObject(childRel);
					}
					break;
			}
		}

		private PersonID MergePerson(IVelbelioDatabaseNext db, FsPerson pmPerson,
			out List<Event> relationshipFacts)
		{
			// The out list is always assigned, even on early returns, so the caller can read Count
			// safely.
			relationshipFacts = new List<Event>();
			if (!pmPerson.UpdateState.HasValue)
			{
				// Unchanged persons are not touched, and 0 signals that nothing was written.
				return 0;
			}

			IDbPerson velbelioPerson = null;
			switch (pmPerson.UpdateState)
			{
				case UpdateStateEnum.New:
					// New persons get a fresh record, and their map entry is replaced so that
					// relations and facts resolve to the new id.
					velbelioPerson = db.DbPersonManager.CreatePerson(0, Guid.Empty);
					NewPersons.Add(velbelioPerson.ID);
					_personMap[pmPerson.Gid] = velbelioPerson.ID;
					break;
				case UpdateStateEnum.Modified:
					// Existing persons are located by their GID parsed as a database id.
					velbelioPerson =
						db.DbPersonManager.Get(ConvertPersonGidToInt(pmPerson.Gid));
					break;
				case UpdateStateEnum.Deleted:
					velbelioPerson =
						db.DbPersonManager.Get(ConvertPersonGidToInt(pmPerson.Gid));
					// A deleted person's facts are not processed. The id is returned after
					// removal.
					db.DbPersonManager.RemoveObject(velbelioPerson);
					return velbelioPerson.ID;
				default:
					return 0;
			}

			// Only the first identifier of the wanted type is used.
			Identifier id = pmPerson.Identifiers.FirstOrDefault(i => i.Type == IdentifierType.Ancestry);
			if (id != null)
			{
				// Write ancestry person id to identity fact, erasing any existing identity facts first.
				IDbPerson dbPerson = velbelioPerson;
				string idValue = id.Value;
				// Every existing identity fact is removed first, so the person ends up with
				// exactly one preferred identity fact. Its text is set only when the identifier
				// value is not empty.
				foreach (IDbFact identFact in db.DbFactManager.GetFacts(dbPerson, (int) FactTypeID.Identity))
				{
					db.DbFactManager.RemoveObject(identFact);
				}
				IDbFact theFact = db.DbFactManager.CreateFactPreferred(dbPerson, (int) FactTypeID.Identity, true);
				if (theFact != null && !string.IsNullOrEmpty(idValue))
				{
					theFact.Text = idValue;
					theFact.Save();
				}
			}

			// Names, genders and events are processed in one loop. Each kind decides its fact type
			// below.
			List<AttributeBase> facts = new List<AttributeBase>();
			facts.AddRange(pmPerson.Names);
			facts.AddRange(pmPerson.Genders);
			facts.AddRange(pmPerson.Events);
			foreach (AttributeBase memberFact in facts)
			{
				IDbFact fact = null;

				FactTypeID type = FactTypeID.None;

				if (memberFact is Name)
				{
					type = FactTypeID.PrimaryName;
				}
				else if (memberFact is Gender)
				{
					type = FactTypeID.Sex;
				}
				else if (memberFact is Event)
				{
					type = (FactTypeID) GetFactTypeIdfromPersonModel((memberFact as Event).Type);
				}

				// Skips event types that map to the unmapped sentinel.
				if ((int) type >= UnmappedFactTypeId)
				{
					continue;
				}

				// Relationship-type facts are handed back to the caller and stored against a
				// relationship later, not on the person.
				if (FactTypeData.GetDefault(type).Info.HasFlag(FactTypeInfo.IsRelationshipFact))
				{
					relationshipFacts.Add(memberFact as Event);
					continue;
				}

				// Every fact of a New person is treated as New whatever its own state, because the
				// person has no facts in the database yet.
				memberFact.UpdateState = pmPerson.UpdateState == UpdateStateEnum.New
					? UpdateStateEnum.New
					: memberFact.UpdateState;
				if (memberFact.UpdateState == null || type == FactTypeID.None)
				{
					continue;
				}
				switch (memberFact.UpdateState)
				{
					case UpdateStateEnum.New:
						fact = velbelioPerson.CreateFact(0, (int) type);
						velbelioPerson.Save();
						UpdateFactData(db, fact, memberFact);
						// A new fact becomes preferred when the person has none of this type yet
						// or its priority is 1.
						if (velbelioPerson.GetFactPreferred((int) type) == null
						    || (memberFact.Priority.HasValue && memberFact.Priority == 1))
						{
							velbelioPerson.SetFactPreferred(fact);
						}
						AttachCitationToFact(db, fact, memberFact.Evidence, _citationMap);
						AttachMediaToFact();
						fact.Save();
						break;
					case UpdateStateEnum.Modified:
						// The fact id must be an integer, or GetFactId throws.
						fact = db.DbFactManager.Get((int) GetFactId(memberFact.Id));
						UpdateFactData(db, fact, memberFact);
						AttachCitationToFact(db, fact, memberFact.Evidence, _citationMap);
						AttachMediaToFact();
						fact.Save();
						break;
					case UpdateStateEnum.Deleted:
						fact = db.DbFactManager.Get((int) GetFactId(memberFact.Id));
						// Deletion removes the fact from the person's Facts collection. The person
						// is saved after each fact, below.
						velbelioPerson.Facts.Remove(fact);
						break;
				}
				velbelioPerson.Save();
			}
			// Finds this person's external record for provider constant 4 and copies in the
			// ordinance status when both exist.
			IDbPersonExternal extId =
				db.DbPersonExternalManager.GetExternalPeople(ExternalDataProvider.FamilySearch)
					.FirstOrDefault(p => p.PersonId == velbelioPerson.ID);
			if (extId != null && pmPerson.OrdinanceStatus != null)
			{
				extId.Status = pmPerson.OrdinanceStatus;
				extId.Save();
			}
			// Person-level evidence is attached to the person's preferred primary name fact.
			AttachCitationToFact(db, velbelioPerson.GetFactPreferred((int) FactTypeID.PrimaryName),
				pmPerson.Evidence, _citationMap);
			return velbelioPerson.ID;
		}

		private int GetRelationshipNatureFromPmRel(FamilyRelationModifierType modifier)
		{
			// Throws KeyNotFoundException for a modifier missing from _relModifierMap.
			return (int) _relModifierMap[modifier];
		}

		private FactID GetFactId(string pmItemId)
		{
			// Starts from the null-string conversion. Convert.ToInt32 then returns 0 for a null id
			// and throws for non-numeric text, which is rethrown with the offending id.
			FactID factId = (string) null;
			try
			{
				factId = Convert.ToInt32(pmItemId);
			}
			catch (Exception ex)
			{
				throw new Exception("Expecting an integer id that matches an VELBELIO FactId: " + pmItemId, ex);
			}
			return factId;
		}

		private void AttachMediaToFact()
		{
		}

		private static void AttachCitationToFact(IVelbelioDatabaseNext db, IDbFact fact,
			IEnumerable<EvidencePointer> evPointers,
			Dictionary<GID, int> citationMap)
		{
			// Pointers whose citation was deleted, could not be loaded, or has no GID are not in
			// the map and are skipped.
			foreach (EvidencePointer pointer in evPointers)
			{
				if (pointer.Gid == null || !citationMap.ContainsKey(pointer.Gid))
				{
					continue;
				}

				IDbSource cite = db.DbCitationManager.Get(citationMap[pointer.Gid]);
				if (cite == null)
				{
					continue;
				}

				// Links the citation to the fact and saves once per link.
				db.DbCitationLinkManager.AddSource(fact, cite);
				fact.Save();
			}
		}

		/// <summary>
		/// return dictionary of Citation GID to local database PK
		/// </summary>
		/// <param name="db"></param>
		/// <param name="masterSourceMap">GID to pk Dictionary for master sources just merged into VELBELIO local database</param>
		/// <param name="citationList"></param>
		/// <returns></returns>
		public Dictionary<GID, int> ImportCitations(IVelbelioDatabaseNext db, Dictionary<GID, int> masterSourceMap,
			IEnumerable<Citation> citationList)
		{
			Dictionary<GID, int> citationMap = new Dictionary<GID, int>();
			foreach (Citation pmCitation in citationList)
			{
				// only iterate on updated items
				if (pmCitation.UpdateState.HasValue)
				{
					IDbSource velbelioCitation = null;
					// Only items with an UpdateState are written. The else branch just maps
					// existing records.
					switch (pmCitation.UpdateState.Value)
					{

						case UpdateStateEnum.New:
							velbelioCitation = db.DbCitationManager.CreateSource();
							NewCitiatons.Add(velbelioCitation.ID);
							if (pmCitation.SourceGid != null)
							{
								// A citation's source GID must be in the source map, or
								// KeyNotFoundException is thrown. Deleted or unloadable sources
								// are absent from it.
								velbelioCitation.MasterSourceID = masterSourceMap[pmCitation.SourceGid];
							}
							UpdateSourceCitationData(velbelioCitation, pmCitation);
							velbelioCitation.Save();
							// Dictionary.Add throws ArgumentException for a duplicate citation
							// GID.
							citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
							break;

						case UpdateStateEnum.Modified:
							// Modified citations are loaded by their GID converted to an int.
							velbelioCitation = db.DbCitationManager.Get(Convert.ToInt32(pmCitation.Gid));
							UpdateSourceCitationData(velbelioCitation, pmCitation);
							if (pmCitation.SourceGid != null)
							{
								velbelioCitation.MasterSourceID = masterSourceMap[pmCitation.SourceGid];
							}
							velbelioCitation.Save();
							citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
							break;

						// Deleted citations are not added to the map, so evidence pointing at them
						// is skipped later.
						case UpdateStateEnum.Deleted:
							velbelioCitation = db.DbCitationManager.Get(Convert.ToInt32(pmCitation.Gid));
							db.DbCitationManager.RemoveObject(velbelioCitation);
							break;
					}
					// The event fires for all three states. For Deleted it reports the id of the
					// removed record.
					CitationProcessed.Raise(this,
						new EventArgs<Tuple<SourceID, UpdateStateEnum>>(
							Tuple.Create((SourceID) velbelioCitation.ID, pmCitation.UpdateState.Value)));
				}
				else
				{
					// load the map with the item(s) as if they were just updated
					int citPk = 0;
					// Unchanged citations are mapped to their existing record when the GID value
					// parses and the record exists. Any exception here, including a duplicate Add,
					// is swallowed.
					try
					{
						citPk = Convert.ToInt32(pmCitation.Gid.Value);
						IDbSource velbelioCitation = db.DbCitationManager.Get(citPk);
						if (velbelioCitation != null)
						{
							citationMap.Add(pmCitation.Gid, velbelioCitation.ID);
						}
					}
					catch
					{
						// ignore; gid couldn't be parsed
					}
				}
			}
			return citationMap;
		}

		public Dictionary<GID, int> ImportSources(IVelbelioDatabaseNext db, IEnumerable<CitationSource> sourceList)
		{
			Dictionary<GID, int> sourceMap = new Dictionary<GID, int>();
			foreach (CitationSource fsSource in sourceList)
			{
				IDbMasterSource velbelioMSource = null;
				// only iterate on updated items
				if (fsSource.UpdateState.HasValue)
				{
					// Same state handling as for citations, applied to master sources.
					switch (fsSource.UpdateState.Value)
					{
						case UpdateStateEnum.New:
							velbelioMSource = db.DbMasterSourceManager.CreateMasterSource();
							NewSources.Add(velbelioMSource.ID);
							UpdateMasterSourceData(velbelioMSource, fsSource);
							velbelioMSource.Save();
							sourceMap.Add(fsSource.Gid, velbelioMSource.ID);
							break;

						case UpdateStateEnum.Modified:
							// Modified sources are loaded by their GID converted to an int.
							velbelioMSource = db.DbMasterSourceManager.Get(Convert.ToInt32(fsSource.Gid));
							UpdateMasterSourceData(velbelioMSource, fsSource);
							velbelioMSource.Save();
							sourceMap.Add(fsSource.Gid, velbelioMSource.ID);
							break;

						case UpdateStateEnum.Deleted:
							velbelioMSource = db.DbMasterSourceManager.Get(Convert.ToInt32(fsSource.Gid));
							// Deleted sources are left out of the map, so a citation that points
							// to one will throw in ImportCitations.
							db.DbMasterSourceManager.RemoveObject(velbelioMSource);
							break;
					}
					SourceProcessed.Raise(this,
						new EventArgs<Tuple<SourceID, UpdateStateEnum>>(
							Tuple.Create((SourceID) velbelioMSource.ID, fsSource.UpdateState.Value)));
				}
				else
				{
					// load the map with the item(s) as if they were just updated
					int mSourcePk = 0;
					// Unchanged sources are mapped to their existing record when possible.
					// Failures are swallowed and leave the source unmapped.
					try
					{
						mSourcePk = Convert.ToInt32(fsSource.Gid);
						velbelioMSource = db.DbMasterSourceManager.Get(mSourcePk);
						if (velbelioMSource != null)
						{
							sourceMap.Add(fsSource.Gid, velbelioMSource.ID);
						}
					}
					catch
					{
						// ignore; gid couldn't be parsed
					}
				}
			}
			return sourceMap;
		}

		private static void UpdateSourceCitationData(IDbSource velbelioCitation, Citation pmCitation)
		{
			// Empty incoming fields leave the stored value as it is. This holds for every field
			// below.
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
				// SingleOrDefault throws InvalidOperationException if the citation already has
				// more than one web link. Otherwise the one link is reused or a new one is
				// created.
				IDbWebLink link = velbelioCitation.WebLinks.SingleOrDefault() ??
				                  velbelioCitation.CreateWebLink();
				link.Url = pmCitation.WebAddress;
			}
			if (!string.IsNullOrEmpty(pmCitation.Transcription))
			{
				// The same single-item rule applies to the note that holds the transcription.
				IDbNote note = velbelioCitation.Notes.SingleOrDefault() ??
				               velbelioCitation.CreateNote();
				note.Text = pmCitation.Transcription;
			}
			velbelioCitation.Save();
		}

		private static void UpdateMasterSourceData(IDbMasterSource velbelioMasterSource, CitationSource pmSource)
		{
			// Copies only non-empty fields, so a partial update never clears stored values.
			if (!String.IsNullOrEmpty(pmSource.Title))
			{
				velbelioMasterSource.Title = pmSource.Title;
			}
			if (!String.IsNullOrEmpty(pmSource.Author))
			{
				velbelioMasterSource.Author = pmSource.Author;
			}
			if (!String.IsNullOrEmpty(pmSource.CallNumber))
			{
				velbelioMasterSource.CallNumber = pmSource.CallNumber;
			}
			if (!String.IsNullOrEmpty(pmSource.Note))
			{
				velbelioMasterSource.Comments = pmSource.Note;
			}
			if (!String.IsNullOrEmpty(pmSource.PublishDate))
			{
				velbelioMasterSource.PublishDate = pmSource.PublishDate;
			}
			if (!String.IsNullOrEmpty(pmSource.PublishLocation))
			{
				velbelioMasterSource.PublisherLocation = pmSource.PublishLocation;
			}
			if (!String.IsNullOrEmpty(pmSource.Publisher))
			{
				velbelioMasterSource.PublisherName = pmSource.Publisher;
			}

			velbelioMasterSource.Save();
		}

		private static void UpdateFactData(IVelbelioDatabaseNext db, IDbFact fact, AttributeBase pmItem)
		{
			// Chooses the writer by runtime type. Any other attribute type leaves the fact
			// unchanged.
			if (pmItem is Name)
			{
				UpdateNameData(fact, pmItem as Name);
			}
			else if (pmItem is Gender)
			{
				UpdateSexData(fact, pmItem as Gender);
			}
			else if (pmItem is Event)
			{
				UpdateEventData(db, fact, pmItem as Event);
			}
		}

		private static void UpdateNameData(IDbFact velbelioNameFact, Name pmName)
		{
			// Name parts are packed into the fact's Text by PersonName.Encode.
			velbelioNameFact.Text = PersonName.Encode(pmName.Given, pmName.Surname, pmName.Suffix);
		}

		private static void UpdateSexData(IDbFact velbelioSexFact, Gender pmGender)
		{
			Sex sex = Sex.Unknown;
			// Parses the gender value's name case-insensitively. Enum.TryParse sets the result to
			// default(Sex) when parsing fails. The fact stores the numeric value as text.
			Enum.TryParse(pmGender.Value.ToString(), true, out sex);
			velbelioSexFact.Text = Convert.ToString((int) sex);
		}

		private static void UpdateEventData(IVelbelioDatabaseNext db, IDbFact velbelioFact, Event pmEvent)
		{
			// The fact may be null when a Modified lookup finds nothing. In that case, or with no
			// event, nothing is written.
			if (velbelioFact == null || pmEvent == null)
			{
				return;
			}

			// Add the event date
			velbelioFact.Date = GetPmDate(pmEvent);

			string status;

			// add a place
			if (!string.IsNullOrEmpty(pmEvent.Place))
			{
				// The place is reused when one with the same encoded name exists, and created
				// otherwise.
				IDbPlace place = GetOrCreatePlace(db, pmEvent);
				velbelioFact.PlaceID = place.ID;
			}
			// Add an event description
			if (!string.IsNullOrEmpty(pmEvent.Description))
			{
				// A description replaces the fact text only when it is not empty.
				velbelioFact.Text = pmEvent.Description;
			}
			// Add status, if present
			status = pmEvent.Details.GetValue("Status");
			// Status comes from the event's "Status" detail and is written only when present.
			if (!string.IsNullOrEmpty(status))
			{
				velbelioFact.Status = status;
			}
		}

		private int GetFactTypeIdfromPersonModel(EventType eventType)
		{
			// Throws KeyNotFoundException for an EventType that is not in mapFrom.
			return mapFrom[eventType];
		}

		/// <summary>
		/// Provider id constants. Only FamilySearch (4) is read, by MergePerson.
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

		private static IDbPlace GetOrCreatePlace(IVelbelioDatabaseNext db, Event pmEvent)
		{
			// The raw place text is the default when no usable normalized place is found.
			PlaceName placeName = new PlaceName(pmEvent.Place);
			if (pmEvent.NormalizedPlaces != null && pmEvent.NormalizedPlaces.Count > 0)
			{
				// Looks only at the first normalized place, and at its first component that is an
				// identifier.
				PlaceComponent comp = pmEvent.NormalizedPlaces[0].PlaceComponents.FirstOrDefault(pc => pc.RepresentationType == PlaceRepresentationType.identifier);
				if (comp != null)
				{
					int? placeId = null;
					try
					{
						// On success, the place becomes an id-based name with empty text plus the
						// looked-up coordinates. Any failure, such as a non-numeric value or a
						// failed lookup, keeps the raw text.
						placeId = Convert.ToInt32(comp.Value);
						IPlace place = new PlaceAuthority().GetPlace(placeId.Value);
						placeName = new PlaceName(string.Empty, placeId, place.Latitude, place.Longitude);
					}
					catch
					{
					}
				}
			}
			// The place is matched by its encoded name, so the same text or the same id resolves
			// to one record.
			return db.DbPlaceManager.GetPlace(placeName.EncodePlaceName()) ??
			       db.DbPlaceManager.CreatePlace(placeName);
		}

		private static string GetPmDate(Event pmEvent)
		{
			// A normalized date takes precedence over the text date. It is built from year, month
			// and day through SDNDate.Encode.
			if (pmEvent.NormalizedDate != null)
			{
				Date pm =
					Date.CreateInstance(
						SDNDate.Encode(pmEvent.NormalizedDate.Year, pmEvent.NormalizedDate.Month, pmEvent.NormalizedDate.Day));
				return DateExtensions.EncodeDate(pm);
			}
			if (string.IsNullOrEmpty(pmEvent.Date))
			{
				return string.Empty;
			}
			// The literal text "BIC" is stored as the before-current-calendar keyword date.
			if (pmEvent.Date.Equals("BIC"))
			{
				return (new KeywordDate(DateKeyword.BeforeCurrentCalendar)).EncodeDate();
			}
			try
			{
				// Text is parsed through DateAuthority first. If that throws, the raw text is
				// wrapped with Date.CreateInstance instead.
				return ((Date) DateAuth.ParseDate(pmEvent.Date)).EncodeDate();
			}
			catch
			{
				return Date.CreateInstance(pmEvent.Date).EncodeDate();
			}
		}
	}
}
