using System;
using System.Linq;
using System.Text;
using VELBELIO.Shared;
using VELBELIO.Services.Contracts;
using VELBELIO.Data.DB.SQLite;
using TaldaTor;
using TaldaTor.Shared;
using VELBELIO.Data.DF;
using TaldaTor.Shared.Data.SQLite.Search;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        #region Construct SQL for Relative Filter String

        #region CreateFactAnyDataSQL for Birth, Chrisom, Death, Burial

        /// <summary>
        /// Builds a query for people who have this fact (Any), or for people who do not have it
        /// (Not). The trailing SQL always goes after the condition.
        /// </summary>
        private string CreateFactAnyDataSQL(dynamic JSON, string baseFactSQL, string sqlCondition, string trailingFactSQL, bool isFactShared)
        {
            string fact = baseFactSQL + sqlCondition;

            string searchCondition = GenerateSearchCondition(JSON, "Place.Name");

            // Only Any and Not are accepted here; any other criteria throws before the SQL is
            // finished.
            switch ((FilterCriteria)JSON.Conditions)
            {
                case FilterCriteria.Any:
                case FilterCriteria.Not:
                    break;

                default:
                    throw new Exception();
            }


            if (trailingFactSQL.Length > 0)
                fact += trailingFactSQL;


            if ((FilterCriteria)JSON.Conditions == FilterCriteria.Not)
            {
                // Not becomes the complement: every Person ID outside the set of people who have
                // the fact.
                fact = string.Format(@"SELECT ID FROM Person WHERE ID NOT IN ({0})",fact);
            }
            return fact;
        }

        private void authority_ParseFailure(object sender, DateParseEventArgs e)
        {
        }

        /// <summary>
        /// Determines if search text needs modification based on presence of LIKE query keys within search text. (e.g. % or _ characters ). This is then modified with escapeCharacter for SQL
        /// </summary>
        /// <param name="text">Search text to check for escape characters and modify</param>
        /// <param name="escapeCharacter">Character used to ESCAPE LIKE query keys (e.g. '%' and '_' characters)</param>
        /// <param name="escapedText">Modified search text</param>
        /// <returns>True if search text is modified</returns>
        private static bool TryEscapeLikePatternText(
                string text,
                char escapeCharacter,
                out string escapedText)
        {
            bool escape = false;
            StringBuilder builder = new StringBuilder();
            foreach (char c in text)
            {
                // A LIKE wildcard is prefixed with the escape character so it matches literally,
                // e.g. "50%" with '\' becomes "50\%".
                if (c == '%' || c == '_')
                {
                    builder.Append(escapeCharacter);
                    escape = true;
                }
                else if (c == escapeCharacter)
                {
                    builder.Append(escapeCharacter);
                    escape = true;
                }

                builder.Append(c);
            }

            // When nothing needed escaping, the original string instance is returned unchanged.
            escapedText = escape ? builder.ToString() : text;

            return escape;
        }

        #endregion

    #endregion

    }
}
