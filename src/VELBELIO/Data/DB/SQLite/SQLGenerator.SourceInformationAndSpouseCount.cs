/*
 * Turns a filter's JSON into SQLite text that yields person IDs, with one method for
 * source-citation filters and one for spouse counts. Each method reads the criterion from
 * JSON.Conditions, picks a fixed query or a format template for it, and throws for any criterion
 * it does not handle. The citation method builds a chain of CTEs and may wrap the result in NOT IN
 * over Person. The spouse method counts Relationship rows per person and adds people with no
 * Relationship rows when a count of zero passes the test.
 */
using System;
using VELBELIO.Shared;
using TaldaTor.Shared;
using Newtonsoft.Json.Linq;
using static TaldaTor.Shared.FilterCriteria;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        /// <summary>
        /// Returns a SELECT with one ID column of person IDs. Every branch is joined with UNION
        /// ALL, so a person can appear more than once, and the column takes its name from the first
        /// SELECT even though later branches alias PersonID.
        /// </summary>
        private string GenerateSourceInformationSQL(dynamic JSON)
        {
            string SQL = string.Empty;
            switch ((FilterCriteria)(JSON.Conditions))
            {
                case CITATION_NOTES_IS_NONE:
                case CITATION_NOTES_IS_NOT_NONE:
                    // Persons are gathered three ways: directly from SourceLink rows with
                    // LinkTableID 5, as both partners of relationships reached through LinkTableID
                    // 7 links or through linked facts whose own LinkTableID is 7, and from facts
                    // with LinkTableID 5 that belong to linked facts. LinkID>0 drops facts with no
                    // target.
                    SQL = "WITH FactList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink WHERE SourceLink.LinkTableID=2), RelationshipList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink WHERE SourceLink.LinkTableID=7 UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) SELECT SourceLink.LinkID AS ID FROM SourceLink WHERE SourceLink.LinkTableID=5 UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID";
                    break;
                case CITATION_NOTES_NONE_OF:
                    // Uses the same chain as above but restricted to SourceList, which holds
                    // sources whose master source meets {0} plus sources that meet {1}, with each
                    // condition joined by OR.
                    SQL = string.Format("WITH MasterSourceList AS (SELECT ID FROM MasterSource WHERE {0}), SourceList AS (SELECT Source.ID AS ID FROM Source, MasterSourceList WHERE Source.MasterSourceID=MasterSourceList.ID UNION ALL SELECT ID FROM Source WHERE {1}), FactList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=2 AND SourceLink.SourceID=SourceList.ID), RelationshipList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=7 AND SourceLink.SourceID=SourceList.ID UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=5 AND SourceLink.SourceID=SourceList.ID UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID", this.PrepareConditionForMasterSourceInformation(JSON, " OR "), this.PrepareConditionForCitationInformation(JSON, " OR "));
                    break;
                case CITATION_NOTES_ALL_OF:
                    // Differs from the NONE_OF query only in joining the master-source conditions
                    // with AND; the citation conditions stay joined with OR.
                    SQL = string.Format("WITH MasterSourceList AS (SELECT ID FROM MasterSource WHERE {0}), SourceList AS (SELECT Source.ID AS ID FROM Source, MasterSourceList WHERE Source.MasterSourceID=MasterSourceList.ID UNION ALL SELECT ID FROM Source WHERE {1}), FactList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=2 AND SourceLink.SourceID=SourceList.ID), RelationshipList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=7 AND SourceLink.SourceID=SourceList.ID UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) SELECT SourceLink.LinkID AS ID FROM SourceLink, SourceList WHERE SourceLink.LinkTableID=5 AND SourceLink.SourceID=SourceList.ID UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID", this.PrepareConditionForMasterSourceInformation(JSON, " AND "), this.PrepareConditionForCitationInformation(JSON, " OR "));
                    break;
                default:
                    throw new Exception();
            }
            // Only CITATION_NOTES_IS_NONE is turned into its complement, every Person ID absent
            // from the linked list; the other cases return the list as built.
            if ((FilterCriteria)(JSON.Conditions) == FilterCriteria.CITATION_NOTES_IS_NONE)
            {
                SQL = string.Format("SELECT ID FROM Person WHERE ID NOT IN ({0})", SQL);
            }
            return SQL;
        }

        /// <summary>
        /// Returns person IDs whose Relationship row count compares with Value through the chosen
        /// operator. For example, Value "2" with SPOUSE_COUNT_IS gives WHERE SpouseCount = 2 with
        /// no extra branch.
        /// </summary>
        private string GenerateSpouseCountSQL(dynamic JSON)
        {
            // Stays 0 when Value is missing, and int.TryParse also writes 0 for non-integer text,
            // so "abc" filters as a count of zero.
            int SpouseCount = 0;
            if (IsPropertyExist(JSON, "Value"))
            {
                int.TryParse((string)JSON.Value, out SpouseCount);
            }
            string Operator = string.Empty;
            string ZeroSpouseCountSQL = string.Empty;
            switch ((FilterCriteria)(JSON.Conditions))
            {
                case SPOUSE_COUNT_IS:
                    Operator = "=";
                    // A target of 0 matches people in no Relationship row, but they are absent
                    // from the grouped counts, so they are appended.
                    if (SpouseCount == 0)
                    {
                        ZeroSpouseCountSQL = " UNION ALL SELECT ID FROM Person WHERE ID NOT IN(SELECT Person1ID FROM Relationship WHERE Person1ID IS NOT NULL UNION SELECT Person2ID FROM Relationship WHERE Person2ID IS NOT NULL)";
                    }
                    break;
                case SPOUSE_COUNT_IS_NOT:
                    Operator = "<>";
                    // A person with no relationships has a count of 0, which differs from any
                    // nonzero target such as 3, so they are appended; for a target of 0 they must
                    // stay out.
                    if (SpouseCount != 0)
                    {
                        ZeroSpouseCountSQL = " UNION ALL SELECT ID FROM Person WHERE ID NOT IN(SELECT Person1ID FROM Relationship WHERE Person1ID IS NOT NULL UNION SELECT Person2ID FROM Relationship WHERE Person2ID IS NOT NULL)";
                    }
                    break;
                case SPOUSE_COUNT_IS_LESS_THAN:
                    Operator = "<";
                    // A count of 0 is below any positive limit, so people without relationships must
                    // be added then; the grouped query only counts people who already have
                    // relationships.
                    if (SpouseCount > 0)
                    {
                        ZeroSpouseCountSQL = " UNION ALL SELECT ID FROM Person WHERE ID NOT IN(SELECT Person1ID FROM Relationship WHERE Person1ID IS NOT NULL UNION SELECT Person2ID FROM Relationship WHERE Person2ID IS NOT NULL)";
                    }
                    break;
                case SPOUSE_COUNT_IS_GREATER_THAN:
                    // No zero-count branch is added, because a count of 0 never exceeds a target
                    // of 0 or more.
                    Operator = ">";
                    break;
                default:
                    throw new Exception();
            }
            // Stacking Person1ID and Person2ID and grouping counts the Relationship rows naming a
            // person on either side, so two rows as Person1ID and one as Person2ID gives 3.
            // ZeroSpouseCountSQL begins with a space because {1}{2} are placed with nothing
            // between them.
            return string.Format("SELECT PersonID AS ID FROM (SELECT PersonID, COUNT(PersonID) AS SpouseCount FROM (SELECT Person1ID AS PersonID FROM Relationship WHERE Person1ID IS NOT NULL UNION ALL SELECT Person2ID AS PersonID FROM Relationship WHERE Person2ID IS NOT NULL) GROUP BY PersonID) WHERE SpouseCount {0} {1}{2}", Operator, SpouseCount, ZeroSpouseCountSQL);
        }
    }
}
