using System;
using VELBELIO.Data.NextDB;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        private const int SharableFactClassFlag = 512;

        private string GenerateAncestorsSQL(dynamic JSON)
        {
            string ancestorsSQL = string.Empty;

            if (IsPropertyExist(JSON, "PersonID"))
            {
                string preferredWhere = string.Empty;
                if (!(bool)JSON.IncludeAllParents)
                    preferredWhere = "AND cr1.Preferred=1";

                string childrenSQL = string.Empty;
                string resultTableName = "Ancestors";
                var ancestorsDroppedVarName = Guid.NewGuid().ToString();
                // The VELBELIO_ArrayAdd/VELBELIO_ArrayContains set is keyed by a fresh GUID per query, so
                // concurrent queries never share a visited list. Seen IDs are skipped, which stops
                // loops in cyclic data.
                string listDroppedSQL = " UNION ALL SELECT 0 WHERE VELBELIO_ArrayDrop('" + ancestorsDroppedVarName + "') > 1";
                string listNotDroppedSQL = string.Empty;
                int maxGenerationWithDescendants = (int)JSON.DescendantsGenerations;

                if (maxGenerationWithDescendants > 0)
                {
                    var childDroppedVarName = Guid.NewGuid().ToString();
                    listNotDroppedSQL = " UNION ALL SELECT 0 WHERE NOT VELBELIO_ArrayDrop('" + childDroppedVarName + "')";

                    // The start person is kept at the descendant limit, so descent starts from
                    // ancestors with Level>0 only and the start person's own children are not
                    // walked from the root row.
                    childrenSQL = string.Format(@"Children (ResultID, IncludeFlag, Level) AS (SELECT ResultID, 0 AS IncludeFlag, CASE WHEN Ancestors.Level>0 THEN 0 ELSE {1} END AS Level FROM Ancestors UNION ALL SELECT cr2.PersonID, VELBELIO_ArrayAdd('{0}', cr2.PersonID), Level+1 FROM ChildRelationship cr2 JOIN Relationship rl3 ON cr2.RelationshipID=rl3.ID INNER JOIN Children ON (rl3.Person1ID=Children.ResultID OR rl3.Person2ID=Children.ResultID) AND cr2.PersonID IS NOT NULL AND Level<{1} AND NOT VELBELIO_ArrayContains('{2}', cr2.PersonID)), ", childDroppedVarName, maxGenerationWithDescendants, childDroppedVarName);
                    // With descendants requested, spouses are looked up for the Children rows,
                    // which already include the ancestors at Level 0.
                    resultTableName = "Children";
                }

                string joinPreferredForSpouses = string.Empty;

                // Without IncludeAllSpouses, only the relationship recorded as the person's
                // preferred one adds a spouse.
                if (!(bool)JSON.IncludeAllSpouses)
                    joinPreferredForSpouses = @" JOIN Person ON ps.PersonID=Person.ID AND r.ID=Person.PreferredRelID";

                long personID = Convert.ToInt64(JSON.PersonID);
                long ancestorsGenerations = Convert.ToInt64(JSON.AncestorsGenerations);

                // Level counts generations from the start person at 0, so AncestorsGenerations=3
                // reaches great-grandparents. A zero or negative count yields only the start
                // person.
                string ancestorsSQLString = @"Ancestors (ResultID, IncludeFlag, Level) AS ( SELECT {0} AS ResultID, 0 AS IncludeFlag, 0 AS Level UNION ALL SELECT rs.PersonID, VELBELIO_ArrayAdd('{1}', rs.PersonID), Level+1 FROM Relationship_Simple AS rs JOIN ChildRelationship cr1 ON cr1.RelationshipID=rs.ID {2} INNER JOIN Ancestors ON cr1.PersonID=Ancestors.ResultID WHERE rs.PersonID IS NOT NULL AND Level<{3} AND NOT VELBELIO_ArrayContains('{4}', rs.PersonID)), ";
                string ancestorsSQL1 = string.Format(ancestorsSQLString, personID, ancestorsDroppedVarName, preferredWhere, ancestorsGenerations, ancestorsDroppedVarName);
                string withSpousesSQL = "PersonWithSpouse (PersonID, Level) AS (" +
                                "SELECT ResultID AS PersonID, 0 FROM " + resultTableName + " WHERE ResultID IS NOT NULL UNION ALL " +
                                "SELECT CASE r.Person1ID WHEN ps.PersonID THEN r.Person2ID ELSE r.Person1ID END, 1 FROM Relationship r " +
                                "INNER JOIN PersonWithSpouse ps ON ps.Level=0 AND (ps.PersonID=r.Person1ID OR ps.PersonID=r.Person2ID)" + joinPreferredForSpouses + ")";

                // Recursive CTEs run in order: Relationship_Simple turns each relationship into
                // two rows, one per partner; Ancestors walks up through it; Children, if present,
                // walks down; PersonWithSpouse adds one spouse level. The two trailing UNION ALL
                // selects run the VELBELIO_ArrayDrop calls as the query finishes.
                ancestorsSQL = @"WITH RECURSIVE Relationship_Simple AS (SELECT ID AS ID, rl1.Person1ID AS PersonID FROM Relationship rl1 UNION ALL SELECT ID, rl2.Person2ID FROM Relationship rl2), " + ancestorsSQL1 + childrenSQL + withSpousesSQL + " SELECT PersonID AS ID FROM PersonWithSpouse WHERE PersonID IS NOT NULL" + listDroppedSQL + listNotDroppedSQL;
            }

            return ancestorsSQL;
        }



        /// <summary>
        /// Shared when the 512 bit is set in the fact class. Returns false when neither data source
        /// is set.
        /// </summary>
        private bool IsFactTypeShared(int factTypeID)
        {
            bool isShared = false;

            if (_databaseNext != null)
                isShared = ((_databaseNext.DbFactTypeManager.Get(factTypeID).FactClass & SharableFactClassFlag) == SharableFactClassFlag);
            else if (_service != null)
                isShared = ((int)_service.FactTypes.Get((FactTypeID)factTypeID).Info & SharableFactClassFlag) == SharableFactClassFlag;

            return isShared;
        }
    }
}
