/*
 * Turns a dynamic JSON filter description into SQL text by reading its Type value as a FilterType
 * and passing the object to the matching generator method of this partial class. The switch only
 * chooses a generator, and the SQL itself comes from those methods. Each early exit, unmatched
 * type or caught failure ends as an empty string.
 */
using System;
using VELBELIO.Services.Contracts;
using VELBELIO.Shared;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        /// <summary>
        /// Generates SQL to filter a query of type
        /// </summary>
        public string GenerateSQL(dynamic JSON)
        {
            // Any input with a Name property returns empty before Type is read, so no generator
            // runs for it.
            if (IsPropertyExist(JSON, "Name"))
            {
                return string.Empty;
            }
            // Starts empty so that a Type value with no matching case, or a failure inside the
            // try, still returns an empty string.
            string ReturnSQL = string.Empty;

            // filter sql is based on the filter type selected
            try
            {
                // The dynamic Type value is cast to FilterType at run time. A missing Type member,
                // or one that cannot convert, throws here and is swallowed by the catch, which
                // leaves the result empty.
                switch ((FilterType)JSON.Type)
                {
                    // Both fact filters share one generator. Any difference between them has to
                    // come from the JSON passed in, since the case adds nothing.
                    case FilterType.FilterByVitalFacts:
                    case FilterType.FilterByAllFacts:
                        ReturnSQL = GenerateFactSQL(JSON);
                        break;
                    case FilterType.FilterByAnyFact:
                        ReturnSQL = GenerateFactAnyDataSQL(JSON);
                        break;
                    case FilterType.FilterByAnyFactDate:
                        ReturnSQL = GenerateAnyFactDate(JSON);
                        break;
                    case FilterType.FilterByAnyFactDescriptions:
                        ReturnSQL = GenerateAnyFactDescription(JSON);
                        break;
                    case FilterType.FilterByAnyFactPlaces:
                        ReturnSQL = GenerateAnyFactPlaces(JSON);
                        break;
                    case FilterType.FilterByAnyFactPlacesDescriptions:
                        ReturnSQL = GenerateAnyFactPlacesDescriptions(JSON);
                        break;
                    case FilterType.FilterByAnyPeopleFactNotes:
                        ReturnSQL = GeneratePeopleFactNotesSQL(JSON);
                        break;
                    case FilterType.FilterByMedia:
                        ReturnSQL = GenerateMediaSQL(JSON);
                        break;
                    case FilterType.FilterByMediaInformation:
                        ReturnSQL = GenerateMediaInformationSQL(JSON);
                        break;
                    case FilterType.FilterByMediaNotes:
                        ReturnSQL = GenerateMediaNotesSQL(JSON);
                        break;
                    case FilterType.FilterBySourceCitationNotes:
                        ReturnSQL = GenerateSourceCitationNotesSQL(JSON);
                        break;
                    case FilterType.FilterBySourceInformation:
                        ReturnSQL = GenerateSourceInformationSQL(JSON);
                        break;
                    case FilterType.FilterBySpouseCount:
                        ReturnSQL = GenerateSpouseCountSQL(JSON);
                        break;
                    case FilterType.FilterByChildRelationshipTypes:
                        ReturnSQL = GenerateChildRelationshipTypesSQL(JSON);
                        break;
                    case FilterType.FilterByUnionRelationshipStatus:
                        ReturnSQL = GenerateUnionRelationshipStatusSQL(JSON);
                        break;
                    case FilterType.FilterByUnionRelationshipType:
                        ReturnSQL = GenerateUnionRelationshipTypeSQL(JSON);
                        break;
                    case FilterType.FilterPerson:
                        ReturnSQL = GeneratePersonSQL(JSON);
                        break;
                    // Only this case ignores the JSON, so its SQL does not depend on any field of
                    // the input.
                    case FilterType.FilterAllPersons:
                        ReturnSQL = GenerateAllPersonsSQL();
                        break;
                    case FilterType.FilterDescendants:
                        ReturnSQL = GenerateDescendantsSQL(JSON);
                        break;
                    case FilterType.FilterAncestors:
                        ReturnSQL = GenerateAncestorsSQL(JSON);
                        break;
                    case FilterType.FilterByStickyNotes:
                        ReturnSQL = GenerateStickyNotesSQL(JSON);
                        break;
                }
            }
            catch (Exception)
            {
            }
            // A generator's result is passed through unchanged. If a generator throws, its
            // assignment never happens, so that failure also ends as an empty string.
            return ReturnSQL;
        }
    }
}
