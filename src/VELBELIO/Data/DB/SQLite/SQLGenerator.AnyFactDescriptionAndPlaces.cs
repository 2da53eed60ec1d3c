/*
 * Builds SQLite query text that returns IDs matching an "any fact" filter, on fact text or on
 * place name. Each method adds a preferred-fact test unless IncludeAlternateFacts is set, appends
 * a search condition from GenerateSearchCondition, and splices the result into both halves of one
 * query: facts with LinkTableID 5, plus both partner IDs of Relationship rows reached through
 * facts with LinkTableID 7.
 */
using System;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB.SQLite {
    public partial class SQLGenerator {
        private string GenerateAnyFactDescription(dynamic JSON) {
            string conditions = string.Empty;

            // A missing IncludeAlternateFacts property counts as false, so only preferred facts
            // are searched.
            if (!IsPropertyExist(JSON, "IncludeAlternateFacts") || !JSON.IncludeAlternateFacts)
                conditions += " AND Fact.Preferred=1";

            FilterCriteria criteria = JSON.Conditions;
            switch (criteria) {
                case FilterCriteria.Equals:
                case FilterCriteria.DoesNotEqual:
                    // IFNULL turns null text into '', so both null and empty text are excluded
                    // before the search applies.
                    conditions += " AND IFNULL(Fact.Text,'')<>''" + GenerateSearchCondition(JSON, "Fact.Text");
                    break;
                default:
                    throw new System.Exception();
            }

            // UNION ALL keeps duplicates, so one ID can appear several times.
            return string.Format("WITH RList AS (SELECT Person1ID AS P1, Person2ID AS P2 FROM Fact JOIN Relationship ON Relationship.ID=Fact.LinkID AND Fact.LinkTableID=7{0}) SELECT Fact.LinkID AS ID FROM Fact WHERE Fact.LinkTableID=5 AND Fact.FactTypeID<>1 AND Fact.FactTypeID<>48{0} UNION ALL SELECT P1 FROM RList WHERE P1 IS NOT NULL UNION ALL SELECT P2 FROM RList WHERE P2 IS NOT NULL",
                conditions);
        }

        private string GenerateAnyFactPlaces(dynamic JSON) {
            string conditions = string.Empty;

            if (!IsPropertyExist(JSON, "IncludeAlternateFacts") || !JSON.IncludeAlternateFacts)
                conditions += " AND Fact.Preferred=1";

            FilterCriteria criteria = JSON.Conditions;
            switch (criteria) {
                case FilterCriteria.Equals:
                case FilterCriteria.DoesNotEqual:
                    conditions += GenerateSearchCondition(JSON, "FORMAT_PLACE_NAME_SIMPLE(Name)");
                    break;
                default:
                    throw new System.Exception();
            }

            // Place is joined in both halves because the condition reads Name.
            return string.Format("WITH RList AS (SELECT Person1ID AS P1, Person2ID AS P2 FROM Fact JOIN Place ON Fact.PlaceID=Place.ID JOIN Relationship ON Relationship.ID=Fact.LinkID AND Fact.LinkTableID=7{0}) SELECT Fact.LinkID AS ID FROM Fact JOIN Place ON Fact.PlaceID=Place.ID WHERE Fact.LinkTableID=5 AND Fact.FactTypeID<>1 AND Fact.FactTypeID<>48{0} UNION ALL SELECT P1 FROM RList WHERE P1 IS NOT NULL UNION ALL SELECT P2 FROM RList WHERE P2 IS NOT NULL",
                conditions);
        }
    }
}
