/*
 * Turns a fact-type filter, passed as dynamic JSON, into a SQL query that returns IDs.
 * GenerateFactSQL builds a WHERE fragment and a SELECT wrapper that are shared by every case. It
 * then passes both to a builder chosen by FactTypeInfo, and that builder completes the query.
 */
using System;
using VELBELIO.Shared;
using VELBELIO.Services.Search;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {                    
        // Get where clause for fact type query
        private string GenerateFactSQL(dynamic JSON)
        {
            int factId = JSON.FactType;
            bool isShared = IsFactTypeShared(factId);
            // The LinkTableID value differs for shared and unshared fact types. The fragment
            // starts with a space so builders can append it directly after the trailing WHERE in
            // sqlBegin.
            string fact = string.Format(" FactTypeID={0} AND LinkTableID={1}", factId, (isShared ? 7 : 5));

            // Shared facts need a different SELECT to get ID since they are in the Relationship table
            string sqlBegin = String.Empty;
            string sqlEnd = String.Empty;
            if (isShared)
            {
                sqlBegin = "WITH RelationshipList AS (SELECT LinkID AS ID FROM Fact WHERE";
                // The outer query joins the collected LinkIDs to Relationship rows. UNION ALL
                // yields one row per non-null person on each matched relationship, so the same ID
                // can appear more than once.
                sqlEnd = ") SELECT Person1ID AS ID FROM Relationship, RelationshipList WHERE Person1ID IS NOT NULL AND Relationship.ID=RelationshipList.ID UNION ALL SELECT Person2ID AS ID FROM Relationship, RelationshipList WHERE Person2ID IS NOT NULL AND Relationship.ID=RelationshipList.ID";
            }
            else
            {
                sqlBegin = "SELECT LinkID AS ID FROM Fact WHERE";
            }

            string returnSQL = String.Empty;

            // Only preferred facts unless 'IncludeAlternateFacts' is provided and true
            if (!(IsPropertyExist(JSON, "IncludeAlternateFacts") && (bool)JSON.IncludeAlternateFacts))
                fact = fact + " AND Fact.Preferred=1";

            // If FactTypeInfo is absent, or is FactTypeInfoNone, the query goes to
            // CreateFactValueSQL, the only builder here that is not given isShared.
            if (IsPropertyExist(JSON, "FactTypeInfo"))
            {
                switch ((FilterFactTypeInfo)JSON.FactTypeInfo)
                {
                    case FilterFactTypeInfo.FactTypeInfoDate:
                        returnSQL = CreateFactDateSQL(JSON, sqlBegin, fact, sqlEnd, isShared);
                        break;
                    case FilterFactTypeInfo.FactTypeInfoPlace:
                        returnSQL = CreateFactPlaceSQL(JSON, sqlBegin, fact, sqlEnd, isShared);
                        break;
                    case FilterFactTypeInfo.TypeInfoDescription:
                        returnSQL = CreateFactDescriptionSQL(JSON, sqlBegin, fact, sqlEnd, isShared);
                        break;
                    case FilterFactTypeInfo.TypeInfoAnyData:
                        returnSQL = CreateFactAnyDataSQL(JSON, sqlBegin, fact, sqlEnd, isShared);
                        break;
                    case FilterFactTypeInfo.FactTypeInfoNone:
                        returnSQL = CreateFactValueSQL(JSON, sqlBegin, fact, sqlEnd);
                        break;
                    // Any other FactTypeInfo value raises a plain Exception with no message.
                    default:
                        throw new Exception();
                }
            }
            else
            {
                returnSQL = CreateFactValueSQL(JSON, sqlBegin, fact, sqlEnd);
            }

            return returnSQL;
        }
    }
}
