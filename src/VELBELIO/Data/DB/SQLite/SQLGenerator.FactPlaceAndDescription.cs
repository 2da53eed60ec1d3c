/*
 * Builds SQL text that filters facts by their place name or by their description text, choosing a
 * clause from the filter's Conditions value. Each method starts from the base fact query plus the
 * caller's condition and appends either a null test or the clause from GenerateSearchCondition. It
 * then appends any trailing SQL. Conditions a method does not handle throw.
 */
using VELBELIO.Support;
using System.Web.Caching;
using TaldaTor.Shared;
using static VELBELIO.Support.Statics;
using System;
using System.ComponentModel.Design.Serialization;
using System.Data.Common;
using VELBELIO.Data.DB.SQLite;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {

        /// <summary>
        /// Empty and non-empty place filters test only whether the fact has a PlaceID. Text matches
        /// compare the simplified place name instead.
        /// </summary>
        private string CreateFactPlaceSQL(dynamic JSON, string baseFactSQL, string sqlCondition, string trailingFactSQL, bool isFactShared)
        {
            string sql = baseFactSQL + sqlCondition;
            // The search clause is built before the switch, even for cases that never use it.
            string factSQL = GenerateSearchCondition(JSON, "FORMAT_PLACE_NAME_SIMPLE(Place.Name)");
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.EmptyOrIsNull:
                    sql += " AND PlaceID IS NULL";
                    break;
                case FilterCriteria.NotEmptyAndNotNull:
                    sql += " AND PlaceID IS NOT NULL";
                    break;

                case FilterCriteria.Exactly:
                case FilterCriteria.Contains:
                    if (isFactShared)
                    {
                        // In shared mode the result begins a RelationshipList common table
                        // expression in place of baseFactSQL, selecting LinkID through a join to
                        // Place.
                        sql = "WITH RelationshipList AS (SELECT LinkID AS ID " +
                              "FROM Fact JOIN Place ON Place.ID=Fact.PlaceID AND" + sqlCondition;
                        sql += factSQL;
                    }
                    else
                    {
                        sql = "SELECT LinkID AS ID " +
                                            "FROM Fact JOIN Place ON Place.ID=Fact.PlaceID AND" + sqlCondition + factSQL;
                    }
                    break;

                default:
                    // BeginsWith and WordBeginsWith are accepted for descriptions but rejected
                    // here.
                    throw new Exception();
            }

            // An empty trailing string adds nothing, so the query ends with the filter clause.
            if (trailingFactSQL.Length > 0)
            {
                sql += trailingFactSQL;
            }
            return sql;
        }

        private string CreateFactDescriptionSQL(dynamic JSON, string baseFactSQL, string sqlCondition, string trailingFactSQL, bool isFactShared)
        {
            string sql = baseFactSQL + sqlCondition;
            string factSQL = GenerateSearchCondition(JSON, "Fact.Text");
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.EmptyOrIsNull:
                    // ifnull maps NULL to '', so a NULL text and an empty text both count as
                    // empty.
                    sql += " AND ifnull(Fact.Text,'') = ''";
                    break;
                case FilterCriteria.NotEmptyAndNotNull:
                    sql += " AND ifnull(Fact.Text,'') != ''";
                    break;

                case FilterCriteria.Exactly:
                case FilterCriteria.Contains:
                    if (isFactShared)
                    {
                        sql += factSQL;
                    }
                    else
                    {
                        sql += factSQL;
                    }
                    break;

                // All four text-matching conditions append the same Fact.Text clause.
                case FilterCriteria.BeginsWith:
                case FilterCriteria.WordBeginsWith:
                    sql += factSQL;
                    break;

                default:
                    throw new Exception();
            }

            if (trailingFactSQL.Length > 0)
            {
                sql += trailingFactSQL;
            }
            return sql;
        }

    }


}
