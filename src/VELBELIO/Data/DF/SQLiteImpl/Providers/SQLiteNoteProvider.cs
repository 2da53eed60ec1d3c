using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Notes of records (the Note table).</summary>
    public class SQLiteNoteProvider : SQLiteDataObjectProvider, INoteProvider
    {
        public SQLiteNoteProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.Note).Table)
        {
        }

        /// <summary>The oldest note of the record with the category (or, when asked, with none); null when there is none.</summary>
        public IDataObject GetFirstNoteWithCategory(int linkId, int linkTableId, string category, bool alsoTakeIntoAccountEmptyCategory)
        {
            string categories = alsoTakeIntoAccountEmptyCategory ? "(Category = ? OR Category IS NULL OR Category = '')" : "Category = ?";
            return QueryObjects("LinkID = ? AND LinkTableID = ? AND " + categories + " ORDER BY ID LIMIT 1", linkId, linkTableId, category).FirstOrDefault();
        }

        /// <summary>(ID, NoteText) of every note.</summary>
        public IEnumerable<Tuple<long, string>> GetNoteInfoForSpellCheck()
        {
            return QueryRows("SELECT ID, NoteText FROM Note ORDER BY ID")
                .Select(row => Tuple.Create(SQLiteValues.ToInt64(row[0]), row[1] as string)).ToList();
        }
    }
}
