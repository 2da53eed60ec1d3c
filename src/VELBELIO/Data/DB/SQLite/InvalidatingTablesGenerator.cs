/*
 * Turns a dynamic filter object into a TableIDMask flag set, chosen by its Type field and, for
 * some types, by its Conditions, PersonID, IncludeAllSpouses or FactType fields.
 * GetInvalidatingTables stores the object in _json before it dispatches, and the private helpers
 * read their fields from that stored object. The helpers therefore depend on that call order, and
 * an instance should handle one call at a time. Only the fact-mask path uses the data service, to
 * check whether a fact type carries the Shared flag.
 */
namespace VELBELIO.Data.DB.SQLite
{
    using TaldaTor.Shared;
    using TaldaTor.Shared.Interfaces;

    public class InvalidatingTablesGenerator
    {
        private IDataService _service;
        /// <summary>
        /// Holds the argument of the latest GetInvalidatingTables call and is overwritten by the
        /// next one.
        /// </summary>
        private dynamic _json;

        public InvalidatingTablesGenerator(IDataService service)
        {
            _service = service;
        }

        /// <summary>
        /// Type is read through dynamic binding and cast to FilterType. A filter type not listed
        /// below throws ArgumentException.
        /// </summary>
        public TableIDMask GetInvalidatingTables(dynamic json)
        {
            _json = json;
            switch((FilterType)json.Type)
            {
                case FilterType.FilterByVitalFacts:
                case FilterType.FilterByAllFacts:
                    return GetFactMask();
                case FilterType.FilterByAnyFact:
                case FilterType.FilterByAnyFactDate:
                case FilterType.FilterByAnyFactDescriptions:
                    // Passing None leaves only FactID and UnionID, with PersonID added when
                    // Conditions is Type.
                    return GetAnyFactMask(TableIDMask.None);
                case FilterType.FilterByAnyFactPlaces:
                case FilterType.FilterByAnyFactPlacesDescriptions:
                    return GetAnyFactMask(TableIDMask.PlaceID);
                case FilterType.FilterByAnyPeopleFactNotes:
                    return GetAnyFactMask(TableIDMask.None);
                case FilterType.FilterByMedia:
                    return GetAnyFactMask(TableIDMask.MultiMediaID);
                case FilterType.FilterByMediaInformation:
                    return GetMediaInformationMask();
                case FilterType.FilterByMediaNotes:
                    return GetMediaNotesMask();
                case FilterType.FilterBySourceCitationNotes:
                    return TableIDMask.FactID | TableIDMask.NoteID | TableIDMask.UnionID
                                | TableIDMask.SourceCitationID;
                case FilterType.FilterBySourceInformation:
                    return GetSourceInformationMask();
                case FilterType.FilterBySpouseCount:
                    return TableIDMask.PersonID | TableIDMask.UnionID;
                case FilterType.FilterByChildRelationshipTypes:
                    return TableIDMask.ChildMemberID;
                case FilterType.FilterByUnionRelationshipStatus:
                case FilterType.FilterByUnionRelationshipType:
                    return TableIDMask.UnionID;
                case FilterType.FilterPerson:
                    // A single-person filter contributes no tables.
                    return TableIDMask.None;
                case FilterType.FilterAllPersons:
                    {
                        return TableIDMask.PersonID;
                    }
                case FilterType.FilterDescendants:
                    {
                        return TableIDMask.UnionID | TableIDMask.ChildMemberID;
                    }
                case FilterType.FilterByStickyNotes:
                    {
                        return TableIDMask.StickyNoteID;
                    }
                case FilterType.FilterAncestors:
                    {
                        return GetAncestorsMask();
                    }
                default:
                    throw new System.ArgumentException("Unexpected filter type");
            }
        }

        private TableIDMask GetAncestorsMask()
        {
            // A PersonID of zero or less yields None. For example, PersonID 5 with
            // IncludeAllSpouses true gives UnionID, ChildMemberID and PersonID.
            if (_json.PersonID <= 0)
            {
                return TableIDMask.None;
            }
            var mask = TableIDMask.UnionID | TableIDMask.ChildMemberID;
            if (_json.IncludeAllSpouses)
            {
                mask |= TableIDMask.PersonID;
            }
            return mask;
        }

        private TableIDMask GetSourceInformationMask()
        {
            var filter = (FilterCriteria)_json.Conditions;
            TableIDMask mask;
            // Any and Type share the smaller set. Every other Conditions value also adds
            // RepositoryID and SourceID.
            if (filter == FilterCriteria.Any || filter == FilterCriteria.Type)
            {
                mask = TableIDMask.FactID | TableIDMask.UnionID | TableIDMask.SourceCitationID;
                if (filter == FilterCriteria.Type)
                {
                    mask |= TableIDMask.PersonID;
                }
            }
            else
            {
                mask = TableIDMask.FactID | TableIDMask.UnionID | TableIDMask.RepositoryID | TableIDMask.SourceID | TableIDMask.SourceCitationID;
            }
            return mask;
        }

        private TableIDMask GetMediaInformationMask()
        {
            return TableIDMask.FactID | TableIDMask.UnionID | TableIDMask.MediaLinkID | TableIDMask.MultiMediaID;
        }

        private TableIDMask GetMediaNotesMask()
        {
            return TableIDMask.FactID | TableIDMask.NoteID | TableIDMask.UnionID | TableIDMask.MultiMediaID;
        }

        /// <summary>
        /// Whatever is passed in specificTables is OR'd onto the base set. For example,
        /// FilterByAnyFactPlaces with Conditions Type gives FactID, UnionID, PlaceID and PersonID.
        /// </summary>
        private TableIDMask GetAnyFactMask(TableIDMask specificTables)
        {
            var filter = (FilterCriteria)_json.Conditions;
            var mask = TableIDMask.FactID | TableIDMask.UnionID | specificTables;
            if (filter == FilterCriteria.Type)
            {
                mask |= TableIDMask.PersonID;
            }
            return mask;
        }

        private TableIDMask GetFactMask()
        {
            var mask = TableIDMask.FactID;
            var filter = (FilterCriteria)_json.Conditions;
            // The fact type must carry the Shared flag for UnionID to be added. FactType is passed
            // through dynamic binding, so it must bind to the int parameter.
            if (IsFactShared(_json.FactType))
            {
                mask |= TableIDMask.UnionID;
            }
            // Both Type and Both add PersonID here, whereas GetAnyFactMask adds it only for Type.
            if (filter == FilterCriteria.Type || filter == FilterCriteria.Both)
            {
                mask |= TableIDMask.PersonID;
            }
            return mask;
        }

        private bool IsFactShared(int factTypeID)
        {
            var retval = false;
            // Without a service the fact is treated as not shared, so GetFactMask leaves UnionID
            // out.
            if (_service != null)
            {
                // The check is true only when every bit of FactTypeInfo.Shared is set in the fact
                // type's Info value.
                retval = ((int)_service.FactTypes.Get((FactTypeID)factTypeID).Info & (int)(FactTypeInfo.Shared)) == (int)FactTypeInfo.Shared;
            }
            return retval;
        }
    }
}
