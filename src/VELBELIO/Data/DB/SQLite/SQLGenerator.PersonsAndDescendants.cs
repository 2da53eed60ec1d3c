using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB.SQLite
{
    /// <summary>
    /// This class could be a part of a library and is used to create queries based on runtime data.
    /// Our runtime data are filter criteria in form of a JSON object.
    /// </summary>

    public partial class SQLGenerator
    {
        /// <summary>
        /// Works for ExpandoObject, JObject, or any other object through reflection. A JObject key
        /// holding a JSON null still counts as present.
        /// </summary>
        public static bool IsPropertyExist(dynamic container, string name)
        {
            if (container is ExpandoObject)
                return ((IDictionary<string, object>)container).ContainsKey(name);
            if (container is JObject)
                return ((JObject)container).GetValue(name) != null;

            return container.GetType().GetProperty(name) != null;
        }

        private string GenerateStickyNotesSQL(dynamic JSON)
        {
            //Regardless of the full/related count what we going to import 
            //is the nonrecursive base family.
            const string stickQry = "SELECT PersonID AS ID FROM StickyNote WHERE PersonID NOT NULL AND isProcessed == 0";

            // Conditions must convert to FilterCriteria; any other value gives an empty query.
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.StickyNotePersons:
                    return stickQry;

                case FilterCriteria.StickyNotePersonsExc:
                    // The complement of the pending sticky-note persons, so the two cases together
                    // cover every person.
                    return "SELECT ID FROM Person where ID NOT IN (" + stickQry + ")";

                default:
                    return string.Empty;
            } // end switch
        }

        private string GeneratePersonSQL(dynamic JSON)
        {
            string retVal = string.Empty;

            // With no PersonID the result is empty text rather than a query.
            if (IsPropertyExist(JSON, "PersonID"))    // we have filter criteria
                retVal = string.Format("SELECT {0} AS ID", ToSqlId((object)JSON.PersonID));

            return retVal;
        }
        private string GenerateAllPersonsSQL()
        {
            return "SELECT ID FROM Person"; //  we import everything
        }

        private string GenerateDescendantsSQL(dynamic JSON)
        {
            string retVal = string.Empty;

            if (IsPropertyExist(JSON, "PersonID"))    // we have filter criteria
            {
                string descendantsSQL = "WITH RECURSIVE Children(ChildPersonID) AS (";
                string formSql = "SELECT {0} as ChildPersonID ";
                descendantsSQL += string.Format(formSql, ToSqlId((object)JSON.PersonID));
                descendantsSQL += "UNION SELECT ChildRelationship.PersonID FROM ChildRelationship JOIN Relationship ON ";
                // A child is reached through a relationship where either partner is already in the
                // set. UNION drops repeated ids, so a loop in the data cannot make the recursion
                // run forever.
                descendantsSQL += "ChildRelationship.RelationshipID = Relationship.ID INNER JOIN Children ON Relationship.Person1ID=Children.ChildPersonID OR Relationship.Person2ID = Children.ChildPersonID ), ";
                descendantsSQL += "PersonWithSpouse (PersonID, Level) AS (SELECT ChildPersonID AS PersonID, 0 FROM Children WHERE ChildPersonID IS NOT NULL ";
                // Each level-0 person adds the other partner of every relationship they belong to.
                // Those rows get level 1 and are never expanded again, so only direct spouses of
                // descendants are added.
                descendantsSQL += "UNION ALL SELECT CASE r.Person1ID WHEN ps.PersonID THEN r.Person2ID ELSE r.Person1ID END, 1 FROM Relationship r INNER JOIN PersonWithSpouse ps ON ";
                descendantsSQL += "ps.Level=0 AND (ps.PersonID=r.Person1ID OR ps.PersonID=r.Person2ID)) SELECT ps.PersonID AS ID FROM PersonWithSpouse ps WHERE ps.PersonID IS NOT NULL";
                retVal = descendantsSQL;
            }

            return retVal;
        }

        // Only a whole number may be placed into the query text.
        private static string ToSqlId(object value)
        {
            // Anything that does not parse as a whole number becomes NULL. A null id makes the
            // recursive query return no rows, and the one-person query return a single null ID.
            long id;
            if (long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                return id.ToString(CultureInfo.InvariantCulture);

            return "NULL";
        }
    }
}
