/*
 * A table whose link table ID is looked up by its name on the first read and then kept.
 */
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB
{
    public class NextDbTable : DbTable
    {
        private int _linkTableID = -1;

        public NextDbTable(string tableName, string xmlGroup, params DbColumn[] columns)
            : base(tableName, xmlGroup, columns)
        {
            _linkTableID = -1;
        }

        public override int LinkTableID
        {
            get
            {
                // -1 marks "not yet looked up"; a lookup result of -1 is not cached, so the next
                // read looks it up again.
                if (_linkTableID == -1)
                    _linkTableID = NextDbUtil.GetTableID(TableName);
                return _linkTableID;
            }
        }
    }
}
