/*
 * Builds SQLite query text that returns person IDs whose fact dates meet a filter read from a
 * dynamic JSON object. Facts with LinkTableID 5 give their LinkID directly. Facts with LinkTableID
 * 7 give both people of the joined Relationship through the RList CTE. NotEqual is built as an
 * Equal match and then inverted.
 */
using System;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;

namespace VELBELIO.Data.DB.SQLite {
  public partial class SQLGenerator {
    private string GenerateAnyFactDate(dynamic JSON) {
      IDate date = null;
      int encodedDate = 0;

      if (IsPropertyExist(JSON, "Value")) {
        date = ValidateDate((string)JSON.Value);
      }

      if (date != null) {
        // With no usable Value, encodedDate stays 0, so Before, After and Equal compare against 0.
        encodedDate = (int)SDNDate.Encode(date.Year, date.Month, date.Day, date.Modifier);
      }

      string and = string.Empty;
      // Preferred facts are required unless IncludeAlternateFacts exists and is true.
      if (!(IsPropertyExist(JSON, "IncludeAlternateFacts") && JSON.IncludeAlternateFacts)) {
        and += " AND Fact.Preferred=1";
      }

      switch ((FilterCriteria)JSON.Conditions) {
      case FilterCriteria.Unknown:
        and += " AND Fact.Date IS NULL";
        break;
      case FilterCriteria.Known:
        and += " AND Fact.Date IS NOT NULL";
        break;
      case FilterCriteria.Equal:
      // NotEqual shares Equal's clause, and the query is inverted further down.
      case FilterCriteria.NotEqual:
        and += string.Format(" AND Fact.Date IS NOT NULL AND CAST(Fact.Date AS INT)='{0}'", encodedDate);
        break;
      case FilterCriteria.Before:
        and += string.Format(" AND CAST(Fact.Date AS INT)<'{0}'", encodedDate);
        break;
      case FilterCriteria.After:
        and += string.Format(" AND CAST(Fact.Date AS INT)>'{0}'", encodedDate);
        break;
      default:
        throw new Exception();
      }

      // Both {0} slots get the same conditions, so they filter RList and the direct facts alike.
      // UNION ALL can return an ID more than once.
      string query = string.Format("WITH RList AS (SELECT Person1ID AS P1, Person2ID AS P2 FROM Fact JOIN Relationship ON Relationship.ID=Fact.LinkID AND Fact.LinkTableID=7{0}) SELECT Fact.LinkID AS ID FROM Fact WHERE Fact.LinkTableID=5 AND Fact.FactTypeID<>1 AND Fact.FactTypeID<>48{0} UNION ALL SELECT P1 FROM RList WHERE P1 IS NOT NULL UNION ALL SELECT P2 FROM RList WHERE P2 IS NOT NULL", and);

      // NOT IN also returns people who have no matching fact at all.
      if ((FilterCriteria)JSON.Conditions == FilterCriteria.NotEqual) {
        query = string.Format("SELECT ID FROM Person WHERE ID NOT IN ({0})", query);
      }

      return query;
    }
  }
}
