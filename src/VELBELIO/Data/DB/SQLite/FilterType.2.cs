/*
 * Lists filter kinds and the kind of fact information a filter looks at. Both enums take implicit
 * values from zero, so inserting or reordering a member shifts the number of every member after
 * it.
 */
namespace VELBELIO.Data.DB.SQLite
{
    public enum FilterType
    {
        FilterUnknown,
        FilterPerson,
        FilterAllPersons,
        FilterAncestors,
        FilterDescendants,
        FilterByVitalFacts,
        FilterByAllFacts,
        FilterByAnyFact,
        FilterByAnyFactDate,
        FilterByAnyFactPlacesDescriptions,
        FilterByAnyFactPlaces,
        FilterByAnyFactDescriptions,
        FilterByAnyPeopleFactNotes,
        FilterByMedia,
        FilterByMediaInformation,
        FilterByMediaNotes,
        FilterBySourceInformation,
        FilterBySourceCitationNotes,
        FilterBySpouseCount,
        FilterByChildRelationshipTypes,
        FilterByUnionRelationshipStatus,
        FilterByUnionRelationshipType,
        FilterByFilterAncestorsDescendants0,
        FilterByFilterAncestorsDescendants1,
        FilterByManyPersonsOldVersionFilterType,
        FilterByStickyNotes
    }

    /// <summary>
    /// FactTypeInfoNone is zero, the default for an unset field of this type.
    /// </summary>
    public enum FilterFactTypeInfo
    {
        FactTypeInfoNone,
        FactTypeInfoDate,
        FactTypeInfoPlace,
        TypeInfoDescription,
        TypeInfoAnyData
    }
}
