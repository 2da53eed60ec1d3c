/*
 * Builds SQLite query text that selects person IDs for filters read from a dynamic JSON object:
 * facts of any kind, notes, child relationship nature, and union relationship status or nature.
 * Each generator casts JSON.Conditions to FilterCriteria and throws a plain exception for any
 * criterion it does not handle. For Others, the fact and note generators build the Self query and
 * wrap it in a NOT IN over Person. The relationship generators pass a column name to
 * CreateRelationshipQuerySQL.
 */
using System;
using Newtonsoft.Json;
using TaldaTor.Shared.Data;
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB.SQLite
{
    #region SQLGenerator

    public partial class SQLGenerator
    {
        #region Fact

        /// <summary>
        /// Accepts only Self and Others. Both build the same union of IDs, which may contain
        /// duplicates because UNION ALL is used.
        /// </summary>
        private string GenerateFactAnyDataSQL(dynamic JSON)
        {
            string SQL = string.Empty;

            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Others:
                case FilterCriteria.Self:
                    // RList holds both person columns of each Relationship that has a Fact with
                    // LinkTableID 7. Each side is selected with its own NULL check, so a
                    // relationship with one empty side still contributes the other person.
                    SQL = @"WITH RList AS (SELECT Person1ID AS P1, Person2ID AS P2 FROM Fact JOIN Relationship ON Relationship.ID=Fact.LinkID AND Fact.LinkTableID=7) SELECT Fact.LinkID AS ID FROM Fact WHERE Fact.LinkTableID=5 AND Fact.FactTypeID<>1 AND Fact.FactTypeID<>48 UNION ALL SELECT P1 FROM RList WHERE P1 IS NOT NULL UNION ALL SELECT P2 FROM RList WHERE P2 IS NOT NULL";
                    break;

                default:
                    throw new System.Exception();
            }

            // For example, if the Self query yields IDs 3 and 8, Others returns every Person ID
            // except 3 and 8.
            if ((FilterCriteria)JSON.Conditions == FilterCriteria.Others)
                SQL = string.Format("SELECT ID FROM Person WHERE ID NOT IN ({0})", SQL);

            return SQL;
        }

        #endregion Fact

        #region People, Fact or Relationship source note

        /// <summary>
        /// Contains and StartsWith filter on note text. Self and Others ignore the text and match
        /// any note.
        /// </summary>
        private string GeneratePeopleFactNotesSQL(dynamic JSON)
        {
            string SQL = string.Empty;

            string conditions = String.Empty;

            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Contains:
                case FilterCriteria.StartsWith:
                    {
                        const string fieldName = "GetTextFromRtf(NoteText)";
                        // The same condition fragment is appended to all three Note selects, so
                        // facts, relationships and people each qualify only through a matching
                        // note.
                        conditions = this.GenerateSearchCondition(JSON, fieldName);
                        // FactList is the facts that carry a note. RelationshipList is
                        // relationships with their own note plus relationships owning such a fact.
                        // The final union maps all of these to person IDs.
                        SQL = $@"WITH FactList AS (SELECT LinkID AS ID FROM NOTE WHERE LinkTableID=2{conditions}),RelationshipList AS (SELECT LinkID AS ID FROM NOTE WHERE LinkTableID=7{conditions} UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) SELECT LinkID AS ID FROM NOTE WHERE LinkTableID=5{conditions} UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID";
                        break;
                    }

                case FilterCriteria.Others:
                case FilterCriteria.Self:
                    // Same shape as the search query but with no text condition.
                    SQL = @"WITH FactList AS (SELECT LinkID AS ID FROM Note WHERE LinkTableID=2),RelationshipList AS (SELECT LinkID AS ID FROM Note WHERE LinkTableID=7 UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID) SELECT LinkID AS ID FROM Note WHERE LinkTableID=5 UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID";
                    break;

                default:
                    throw new System.Exception();
            }

            if ((FilterCriteria)JSON.Conditions == FilterCriteria.Others)
                SQL = string.Format("SELECT ID FROM Person WHERE ID NOT IN ({0})", SQL);

            return SQL;
        }

        #endregion People, Fact or Relationship source note

        #region ChildRelationship

        #region Nature

        private string GenerateChildRelationshipTypesSQL(dynamic JSON)
        {
            // Stays 0 when the JSON has no PredefinedValue property.
            int predefinedValue = 0;
            // get predefined index
            if (IsPropertyExist(JSON, "PredefinedValue"))
                predefinedValue = JSON.PredefinedValue;

            string op = string.Empty;
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Is:
                    op = "=";
                    break;

                case FilterCriteria.IsNot:
                    op = "<>";
                    break;

                default:
                    throw new System.Exception();
            }

            // Both nature columns are tested. With Nature1=2, Nature2=3 and value 2, IsNot still
            // matches because 3<>2, so the person is returned.
            string SQL = string.Format(@"SELECT PersonID AS ID FROM ChildRelationship WHERE Nature1 {0} {1} OR Nature2 {0} {1}", op, predefinedValue);

            return SQL;
        }

        #endregion Nature

        #endregion

        #region Relationship

        #region Status

        private string GenerateUnionRelationshipStatusSQL(dynamic JSON)
        {
            // The column name selects which relationship field CreateRelationshipQuerySQL filters
            // on.
            return this.CreateRelationshipQuerySQL(JSON, "Status");
        }

        #endregion Status

        #region Nature

        private string GenerateUnionRelationshipTypeSQL(dynamic JSON)
        {
            return this.CreateRelationshipQuerySQL(JSON, "Nature");
        }
        #endregion Type

        #endregion
    }

    #endregion SQLGenerator
}
