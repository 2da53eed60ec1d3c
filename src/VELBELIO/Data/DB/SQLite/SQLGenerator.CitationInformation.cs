/*
 * Builds one search condition over the Comment, Footnote, PageNumber and Abbreviated fields by
 * joining a per-field condition for each with the caller's logical operator.
 */
using VELBELIO.Model.Find;
using VELBELIO.Model.Geography;
using VELBELIO.Model.Sources;
using VELBELIO.Model.SubDataEntity;
using TaldaTor.Shared.Data;

namespace VELBELIO.Data.DB.SQLite
{
    public partial class SQLGenerator
    {
        private string PrepareConditionForCitationInformation(dynamic JSON, string logicalOperation)
        {
            // The operator is inserted verbatim three times, with no added spaces or enclosing
            // parentheses.
            return GenerateSearchCondition(JSON, "Comment", false, true) + logicalOperation + GenerateSearchCondition(JSON, "Footnote", false, true) + logicalOperation + GenerateSearchCondition(JSON, "PageNumber", false, true) + logicalOperation + GenerateSearchCondition(JSON, "Abbreviated", false, true);
        }
    }
}
