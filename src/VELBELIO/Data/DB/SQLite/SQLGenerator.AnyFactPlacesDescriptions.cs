/*
 * Builds an SQLite query that returns IDs whose facts match a search on either the simplified
 * place name or the fact text. It gathers the LinkID of matching facts with LinkTableID 5,
 * excluding fact types 1 and 48, plus both person IDs of relationships whose LinkTableID 7 facts
 * match.
 */
using System;
using VELBELIO.Shared;
using VELBELIO.Data.DB;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        private string GenerateAnyFactPlacesDescriptions(dynamic JSON)
        {
            string preferred = String.Empty;
            // Restricts to preferred facts unless IncludeAlternateFacts exists and is true.
            if (!(IsPropertyExist(JSON, "IncludeAlternateFacts") && JSON.IncludeAlternateFacts))
            {
                preferred = " AND Fact.Preferred=1";
            }
            preferred += " AND (" + GenerateSearchCondition(JSON, "FORMAT_PLACE_NAME_SIMPLE(Name)", false, true);
            // DoesNotContain joins the place and text tests with AND, so neither may match;
            // Contains uses OR, so either suffices.
            preferred += (((FilterCriteria)JSON.Conditions) == FilterCriteria.DoesNotContain ? " AND " : " OR ") + GenerateSearchCondition(JSON, "Fact.Text", false, true) + ")";
            FilterCriteria criteria = (FilterCriteria)JSON.Conditions;
            // Only Contains and DoesNotContain are accepted; any other criterion throws.
            if (criteria != FilterCriteria.Contains && criteria != FilterCriteria.DoesNotContain)
            {
                throw new Exception();
            }
            // The same filter fills both {0} slots; UNION ALL keeps duplicate IDs, and null
            // relationship partners are dropped.
            string res = String.Format("WITH RList AS (SELECT Person1ID AS P1, Person2ID AS P2 FROM Fact JOIN Place ON Fact.PlaceID=Place.ID JOIN Relationship ON Relationship.ID=Fact.LinkID AND Fact.LinkTableID=7{0}) SELECT Fact.LinkID AS ID FROM Fact JOIN Place ON Fact.PlaceID=Place.ID WHERE Fact.LinkTableID=5 AND Fact.FactTypeID<>1 AND Fact.FactTypeID<>48{0} UNION ALL SELECT P1 FROM RList WHERE P1 IS NOT NULL UNION ALL SELECT P2 FROM RList WHERE P2 IS NOT NULL", preferred);
            return res;
        }
    }
}
