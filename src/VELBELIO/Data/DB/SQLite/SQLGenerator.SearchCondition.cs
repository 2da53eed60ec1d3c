/*
 * Turns one dynamic filter object into a SQL condition fragment for SQLite, read from its Value,
 * MatchAll, Conditions and PredefinedValue members. The Conditions value picks the branch: pattern
 * matching through ulike calls, comparison with an empty or predefined text, or NULL checks. Each
 * non-empty result starts with " AND " or a space so the caller can append it to an existing WHERE
 * clause, unless suppressFirstAnd removes that prefix in the pattern branch.
 */
using TaldaTor.CommonClass;
using System;
using System.Linq;
using System.Text;
using TaldaTor.CommonState;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        #region Helpers

        #region Misc

        /// <summary>
        /// Returns an empty string when Conditions matches none of the handled criteria, or when a
        /// pattern search has no words.
        /// </summary>
        private string GenerateSearchCondition(dynamic JSON, string fieldName, bool useOnlyLike = false, bool suppressFirstAnd = false)
        {
            // val is the cleaned, word-separated text; wholeValue keeps the text as given for
            // Exactly and BeginsWith.
            String val = String.Empty;
            String wholeValue = String.Empty;
            if (IsPropertyExist(JSON, "Value"))
            {
                StringBuilder sbVal = new StringBuilder();
                sbVal.Append(JSON.Value);
                wholeValue = sbVal.ToString();
                // Commas act as word separators, and the loop collapses runs of spaces, so "a,,b"
                // becomes "a  b" and then "a b".
                sbVal.Replace(",", " ");
                while (sbVal.ToString().IndexOf("  ")>-1)
                {
                    sbVal.Replace("  ", " ");
                }
                val = sbVal.ToString();
            }

            bool singleValue = true;
            string matchOperator = " AND ";
            // Without MatchAll the operator defaults to AND, so a multi-word search requires
            // every word.
            if (IsPropertyExist(JSON, "MatchAll"))
            {
                if ((bool)JSON.MatchAll)
                    matchOperator = " AND ";
                else
                    matchOperator = " OR ";
            }

            string searchCriteria = String.Empty;
            bool exactly = ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.Exactly;
            bool beginsWith = ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.BeginsWith;
            bool wordBeginsWith = ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.WordBeginsWith;
            if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.Contain ||
                ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.DontContain ||
                exactly || beginsWith || wordBeginsWith)
            {
                // Doubled single quotes keep the value inside the quoted SQL literal built below.
                if (!String.IsNullOrEmpty(val))
                    val = val.Replace("'", "''");
                // A null separator array splits on whitespace, and RemoveEmptyEntries gives zero
                // words for an empty or blank value, which adds no condition.
                string[] strArray = val.Split((string[]) null, StringSplitOptions.RemoveEmptyEntries);
                // Exactly matches the value as given as the whole text, begins-with at its start;
                // word-begins-with matches each word after a space, with a space put before the text.
                if ((exactly || beginsWith) && strArray.Length > 0)
                    strArray = new[] { wholeValue.Trim().Replace("'", "''") };
                // Traced for "abc": Contain and DontContain give '%abc%', BeginsWith 'abc%',
                // Exactly 'abc', and WordBeginsWith '% abc%'.
                string patternStart = exactly || beginsWith ? string.Empty : wordBeginsWith ? "% " : "%";
                string patternEnd = exactly ? string.Empty : "%";
                if (wordBeginsWith)
                    fieldName = $"(' ' || {fieldName})";
                string ulike;
                if (useOnlyLike)
                    ulike = string.Format(" ulike");
                else
                {
                    // DontContain negates every ulike call, giving " NOT ulike"; the other pattern
                    // criteria use plain " ulike".
                    var isEmpty = ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.DontContain;
                    ulike = string.Format(" {0}ulike", isEmpty ? "NOT " : string.Empty);
                }

                // Added only when TryEscapeLikePatternText returns true for a word, so that ulike
                // gets the backslash as its escape character.
                var escapeClause = ", '\\'";

                if (strArray.Length == 1)
                {
                    string condPrefix = suppressFirstAnd ? "" : " AND ";
                    // val is replaced by the escaped text from TryEscapeLikePatternText before it
                    // goes into the pattern.
                    bool useEscape = TryEscapeLikePatternText(strArray[0], '\\', out val);
                    searchCriteria = $"{condPrefix}{ulike}('{patternStart}{val}{patternEnd}', {fieldName}{(useEscape ? escapeClause : string.Empty)})";
                }
                else if (strArray.Length > 1)
                {
                    // With Contain and MatchAll false, "a b" gives " AND ( ulike('%a%', f) OR
                    // ulike('%b%', f))"; singleValue keeps the operator off the first word.
                    searchCriteria = suppressFirstAnd ? " (" : " AND (";
                    foreach (string word in strArray)
                    {
                        if (singleValue)
                            singleValue = false;
                        else
                            searchCriteria += matchOperator;

                        bool useEscape = TryEscapeLikePatternText(word, '\\', out string escapedText);
                        searchCriteria += $"{ulike}('{patternStart}{escapedText}{patternEnd}', {fieldName}{(useEscape ? escapeClause : string.Empty)})";
                    }
                    searchCriteria += ")";
                }
            }
            else if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.EmptyBlanks || 
                ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.NotEmptyBlanks)
            {
                //because this is query on database, it must set "" to use database index ( cfield='' )           
                if (IsPropertyExist(JSON, "PredefinedValue"))
                    val = (string)JSON.PredefinedValue.ToString();
                if (!String.IsNullOrEmpty(val))
                    val = val.Replace("'", "''");

                if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.EmptyBlanks)
                {
                    searchCriteria = string.Format(" AND {0} = '{1}'", fieldName, val);
                }
                else
                {
                    // ifnull makes NULL compare as '', so NULL rows are excluded like empty ones
                    // when the value is ''.
                    searchCriteria = string.Format(" AND ifnull({0},'') <> '{1}'", fieldName, val);
                }
            }
            else if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.EmptyNull ||
                ((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.NotEmptyNull)
            {
                if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.EmptyNull)
                {
                    // Matches only rows where the field is NULL; a stored empty string fails the
                    // IS NULL test.
                    searchCriteria = string.Format(" AND {0} IS NULL AND ifnull({0},'') = ''", fieldName);
                }
                else if (((TaldaTor.Shared.FilterCriteria)JSON.Conditions) == TaldaTor.Shared.FilterCriteria.NotEmptyNull)
                {
                    // Excludes both NULL and empty-string values.
                    searchCriteria = string.Format(" AND {0} IS NOT NULL AND ifnull({0},'') != ''", fieldName);
                }
            }

            return searchCriteria;
        }
        #endregion


        #endregion
    }
}
