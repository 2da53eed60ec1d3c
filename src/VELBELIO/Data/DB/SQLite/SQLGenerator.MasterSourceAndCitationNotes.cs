/*
 * Builds SQLite search text for the master source and citation note filters from a dynamic JSON
 * filter object. One method joins per-column search conditions with a caller-supplied operator.
 * The other puts a note-text condition into a chain of common table expressions and returns a
 * query that gathers IDs reached from matching notes. Both depend on GenerateSearchCondition for
 * the per-column fragments.
 */
namespace VELBELIO.Data.DB.SQLite
{
    using System;
    using System.Text;
    using VELBELIO.Shared;
    using TaldaTor.Shared;
    using Newtonsoft.Json;

    public partial class SQLGenerator
        {
            /// <summary>
            /// Adds five column conditions in a fixed order, each followed by logicalOperation
            /// except the last, so five fragments are joined by four operators.
            /// </summary>
            private string PrepareConditionForMasterSourceInformation(dynamic JSON, string logicalOperation)
            {
                var conditions = new StringBuilder();

                var sb = new StringBuilder();
                sb.Append(GenerateSearchCondition(JSON, "Comments", false, true));
                sb.Append(logicalOperation);
                conditions.Append(sb);

                sb = new StringBuilder();
                sb.Append(GenerateSearchCondition(JSON, "Title", false, true));
                sb.Append(logicalOperation);
                conditions.Append(sb);

                sb = new StringBuilder();
                sb.Append(GenerateSearchCondition(JSON, "Author", false, true));
                sb.Append(logicalOperation);
                conditions.Append(sb);

                sb = new StringBuilder();
                sb.Append(GenerateSearchCondition(JSON, "PublisherName", false, true));
                sb.Append(logicalOperation);
                conditions.Append(sb);

                sb = new StringBuilder();
                // No operator follows this last fragment, so the result does not end in a dangling
                // operator.
                sb.Append(GenerateSearchCondition(JSON, "PublisherLocation", false, true));
                conditions.Append(sb);

                return conditions.ToString();
            }

            private string GenerateSourceCitationNotesSQL(dynamic JSON)
            {
                // The fragment goes into the NOTE filter of the first expression, so only notes
                // matching the JSON search seed the chain.
                string noteText = GenerateSearchCondition(JSON, "GetTextFromRtf(noteText)");

                // Each expression feeds the next: citations lead to facts, and both lead to
                // relationships. The final UNION ALL keeps duplicate IDs and takes its column name
                // from the first branch.
                var sql = "WITH CitationList AS (SELECT LinkID AS ID FROM NOTE WHERE LinkTableID=16" + noteText + ")," +
                          "FactList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, CitationList WHERE SourceLink.LinkTableID=2 AND SourceLink.SourceID=CitationList.ID)," +
                          "RelationshipList AS (SELECT SourceLink.LinkID AS ID FROM SourceLink, CitationList WHERE SourceLink.LinkTableID=7 AND SourceLink.SourceID=CitationList.ID UNION ALL " +
                          "SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) " +
                          "SELECT SourceLink.LinkID AS ID FROM SourceLink, CitationList WHERE SourceLink.LinkTableID=5 AND SourceLink.SourceID=CitationList.ID UNION ALL " +
                          "SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL " +
                          "SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL " +
                          "SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID";

                var criteria = (FilterCriteria) JSON.Conditions;

                // Any Conditions value other than Or or And ends in an exception, so the query is
                // returned only for those two values.
                if (criteria != FilterCriteria.Or && criteria != FilterCriteria.And)
                {
                    throw new Exception();
                }

                return sql;
            }
        }
}
