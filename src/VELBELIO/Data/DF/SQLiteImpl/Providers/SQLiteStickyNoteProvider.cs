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
    /// <summary>Sticky notes of people (the StickyNote table).</summary>
    public class SQLiteStickyNoteProvider : SQLiteDataObjectProvider, IStickyNoteProvider
    {
        public SQLiteStickyNoteProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.StickyNote).Table)
        {
        }

        /// <summary>
        /// People with live (not deleted) notes; completed notes count only when archived ones are
        /// included, and 0 stands for the notes of no person when unassigned ones are included.
        /// </summary>
        public IList<long> GetStickyNotePersonIDs(bool includeArchived, bool includeUnassigned)
        {
            return QueryIds("SELECT DISTINCT IFNULL(PersonID, 0) AS PID FROM StickyNote WHERE IsDeleted = 0 AND (? OR ProcessingStatus <> ?) AND (? OR IFNULL(PersonID, 0) <> 0) ORDER BY PID",
                includeArchived, (int)ProcessingStatus.Completed, includeUnassigned);
        }

        /// <summary>Every creator e-mail once (compared without case), in the spelling of its first note.</summary>
        public IList<string> GetAllCreatorEmails()
        {
            return QueryRows("SELECT CreatorEmail FROM StickyNote WHERE IFNULL(CreatorEmail, '') <> '' GROUP BY CreatorEmail COLLATE NOCASE HAVING ID = MIN(ID) ORDER BY CreatorEmail COLLATE NOCASE")
                .Select(row => (string)row[0]).ToList();
        }

        /// <summary>When the creator (e-mail without case) made the latest note; null when none.</summary>
        public DateTime? GetLastSNCreationDate(string creatorEmail)
        {
            object latest = QueryScalar("SELECT MAX(CreateDate) FROM StickyNote WHERE CreatorEmail = ? COLLATE NOCASE", creatorEmail);
            return latest == null ? (DateTime?)null : (DateTime)SQLiteValues.FromDb(latest, ColumnType.DateTime);
        }
    }
}
