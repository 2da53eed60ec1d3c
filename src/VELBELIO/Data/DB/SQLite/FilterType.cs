/*
 * Named integer codes from 0 to 25, each assigned explicitly, so reordering members changes no
 * number.
 */
namespace VELBELIO.Data.DB.SQLite
{
    public enum FilterType
    {
        FilterUnknown = 0,
        FilterPerson = 1,
        FilterAllPersons = 2,
        FilterAncestors = 3,
        FilterDescendants = 4,
        FilterByVitalFacts = 5,
        FilterByAllFacts = 6,
        FilterByAnyFact = 7,
        FilterByAnyFactDate = 8,
        FilterByAnyFactPlacesDescriptions = 9,
        /// <summary>
        /// Literals switch to hexadecimal here: 0xa is 10, 0x10 is 16 and the last, 0x19, is 25,
        /// with no gaps.
        /// </summary>
        FilterByAnyFactPlaces = 0xa,
        FilterByAnyFactDescriptions = 0xb,
        FilterByAnyPeopleFactNotes = 0xc,
        FilterByMedia = 0x0d,
        FilterByMediaInformation = 0x0e,
        FilterByMediaNotes = 0x0f,
        FilterBySourceInformation = 0x10,
        FilterBySourceCitationNotes = 0x11,
        FilterBySpouseCount = 0x12,
        FilterByChildRelationshipTypes = 0x13,
        FilterByUnionRelationshipStatus = 0x14,
        FilterByUnionRelationshipType = 0x15,
        FilterByFilterAncestorsDescendants0 = 0x16,
        FilterByFilterAncestorsDescendants1 = 0x17,
        FilterByManyPersonsOldVersionFilterType = 0x18,
        FilterByStickyNotes = 0x19
    }
}
