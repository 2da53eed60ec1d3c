/*
 * Builds SQLite query text that yields lists of person IDs for search filters on relationships,
 * linked media, media captions and descriptions, and media notes. Each method reads the filter's
 * Conditions, plus its PredefinedValue or search text, from a dynamic JSON object, and returns a
 * SELECT that lists IDs. The media queries share one chain of CTEs: MediaLink rows give direct
 * IDs, Relationship IDs whose two person columns are added, or Fact IDs whose own LinkID is
 * followed the same way. Any Conditions value a method does not handle throws.
 */
using TaldaTor.Shared;
using Newtonsoft.Json;
using System;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        /// <summary>
        /// Returns both person IDs of every relationship whose fieldName column compares to the
        /// filter value, with each side as its own row.
        /// </summary>
        private string CreateRelationshipQuerySQL(dynamic JSON, string fieldName)
        {
            // Stays 0 when the filter has no PredefinedValue, so the comparison is then made
            // against 0.
            int ID = 0;

            if (IsPropertyExist(JSON, "PredefinedValue"))
                ID = JSON.PredefinedValue;

            var comparator = string.Empty;
            // Only Equals and NotEquals map to an operator; any other criterion throws.
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Equals:
                    comparator = "=";
                    break;
                case FilterCriteria.NotEquals:
                    comparator = "<>";
                    break;
                default:    // Shouldn't be any other cases
                    throw new Exception();
            }

            // fieldName is placed into the SQL unquoted, so it must be a column name. For example
            // fieldName "RelationshipType", NotEquals and PredefinedValue 3 give "RelationshipType
            // <> 3", and both people of each matching row are listed.
            return string.Format("WITH RList AS (" +
                    "SELECT Person1ID as P1, Person2ID as P2 FROM Relationship " +
                    "WHERE Person1ID IS NOT NULL AND Person2ID IS NOT NULL AND {0} {1} {2}" +
                ") " +
                "SELECT P1 AS ID FROM RList UNION ALL SELECT P2 FROM RList"
                , fieldName
                , comparator
                , ID);
        }

        /// <summary>
        /// Lists the people linked to any media, or with Not_Contains the people linked to none.
        /// </summary>
        private string GenerateMediaSQL(dynamic JSON)
        {
            // MediaLink rows with LinkTableID 5 add their LinkID directly. Rows with 7 name
            // relationships, whose two persons are added. Rows with 2 name facts, whose own 7 or 5
            // links (LinkID above 0) are followed the same way. UNION ALL keeps duplicates, so an
            // ID can appear several times.
            var mediaIDList_sql =
                "WITH FactList AS (" +
                    "SELECT LinkID AS ID FROM MediaLink WHERE LinkTableID=2" +
                "),RelationshipList AS (" +
                    "SELECT LinkID AS ID FROM MediaLink WHERE LinkTableID=7 " +
                    "UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID" +
                ") " +
                "SELECT LinkID AS ID FROM MediaLink WHERE LinkTableID=5 " +
                "UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID";

            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Contains:
                    break;
                case FilterCriteria.Not_Contains:
                    // Turns the linked list into its complement by taking every Person ID absent
                    // from it.
                    mediaIDList_sql = "SELECT ID FROM Person WHERE ID NOT IN (" + mediaIDList_sql + ")";
                    break;
                default:    // Shouldn't be any other cases
                    throw new Exception();
            }

            return mediaIDList_sql;
        }

        /// <summary>
        /// Lists people linked, directly or through a relationship or fact, to media files whose
        /// description or caption conditions hold.
        /// </summary>
        private string GenerateMediaInformationSQL(dynamic JSON)
        {
            var connectingOperand = string.Empty;

            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Exist:
                    connectingOperand = " OR ";
                    break;
                case FilterCriteria.Not_Exist:
                    connectingOperand = " AND ";
                    break;
                default:
                    throw new Exception();
            }

            // The description and caption conditions are combined, so for Exist matching either
            // field selects the media file, and for Not_Exist both fields must lack the text.
            string fileName_sql = GenerateSearchCondition(JSON, "FileDescription", false, true) + connectingOperand +
                                  GenerateSearchCondition(JSON, "FileCaption", false, true);

            // MediaList narrows the traversal used by GenerateMediaSQL to the media files that
            // match fileName_sql. The join with MediaLink repeats a file ID once per link it has.
            var mediaIDList_sql = String.Format(
                "WITH MediaList AS (" +
                    "SELECT MediaFile.ID AS ID FROM MediaFile JOIN MediaLink ON MediaLink.MediaFileID=MediaFile.ID WHERE {0}" +
                "),FactList AS (" +
                    "SELECT LinkID AS ID FROM MediaLink, MediaList WHERE LinkTableID=2 AND MediaLink.MediaFileID=MediaList.ID" +
                "),RelationshipList AS (" +
                    "SELECT LinkID AS ID FROM MediaLink, MediaList WHERE LinkTableID=7 AND MediaLink.MediaFileID=MediaList.ID UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID" +
                ") " +
                "SELECT LinkID AS ID FROM MediaLink, MediaList WHERE LinkTableID=5 AND MediaLink.MediaFileID=MediaList.ID " +
                "UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID"
                , fileName_sql);

            return (mediaIDList_sql);
        }

        /// <summary>
        /// Lists people reached from media files that have a note matching the search text, with
        /// the text taken out of the RTF note before matching.
        /// </summary>
        private string GenerateMediaNotesSQL(dynamic JSON)
        {
            string noteText = GenerateSearchCondition(JSON, "GetTextFromRtf(noteText)");

            // The condition goes right after "LinkTableID=13" with no separator, so it has to
            // supply its own leading connector or be empty. NOTE.LinkID is then used as the
            // MediaFile ID.
            var mediaIDList_sql = String.Format(
                "WITH MediaList AS (" +
                    "SELECT LinkID AS ID FROM NOTE WHERE LinkTableID=13{0}" +
                "),FactList AS (" +
                    "SELECT MediaLink.LinkID AS ID FROM MediaLink, MediaList WHERE MediaLink.LinkTableID=2 AND MediaLink.MediaFileID=MediaList.ID" +
                "),RelationshipList AS (" +
                    "SELECT MediaLink.LinkID AS ID FROM MediaLink, MediaList WHERE MediaLink.LinkTableID=7 AND MediaLink.MediaFileID=MediaList.ID " +
                    "UNION ALL SELECT Fact.LinkID AS ID FROM Fact, FactList WHERE Fact.LinkTableID=7 AND Fact.LinkID>0 AND Fact.ID=FactList.ID" +
                ") " +
                "SELECT MediaLink.LinkID AS ID FROM MediaLink, MediaList WHERE MediaLink.LinkTableID=5 AND MediaLink.MediaFileID=MediaList.ID " +
                "UNION ALL SELECT Person1ID AS PersonID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT Person2ID AS PersonID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID " +
                "UNION ALL SELECT LinkID AS ID FROM Fact, FactList WHERE LinkTableID=5 AND LinkID>0 AND Fact.ID=FactList.ID"
                , noteText);

            // Exist and Not_Exist return the same text here. The switch only rejects other
            // conditions.
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Exist:
                    break;
                case FilterCriteria.Not_Exist:
                    break;
                default:
                    throw new Exception();
            }

            return mediaIDList_sql;
        }
    }
}
