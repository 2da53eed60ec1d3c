/*
 * Answers master source queries through the base provider's helpers: a count of the table, the
 * master sources reached from a media file by way of the citations (Source rows) it is linked to,
 * and id and title pairs for spell checking.
 */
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
    /// <summary>Master sources (the MasterSource table).</summary>
    public class SQLiteMasterSourceProvider : SQLiteDataObjectProvider, IMasterSourceProvider
    {
        public SQLiteMasterSourceProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.MasterSource).Table)
        {
        }

        public long GetCount(bool useMainDb)
        {
            return GetCount();
        }

        /// <summary>Ids of the master sources whose citations have the media file linked to them.</summary>
        public IList<long> GetAssociatedSourceObjectIDsWhichContainsMedia(int mediaFileId)
        {
            // DISTINCT makes a master source appear once even when the media file is linked to
            // several of its citations; only MediaLink rows whose LinkTableID is the Source table
            // are joined.
            return QueryIds("SELECT DISTINCT Source.MasterSourceID FROM Source JOIN MediaLink ON MediaLink.LinkID = Source.ID " +
                "WHERE MediaLink.LinkTableID = ? AND MediaLink.MediaFileID = ? ORDER BY Source.MasterSourceID",
                (int)NextDbUtil.TableID.Source, mediaFileId);
        }

        /// <summary>(ID, Title) of every master source.</summary>
        public IEnumerable<Tuple<long, string>> GetMasterSourceInfoForSpellCheck()
        {
            // A NULL or non-text title becomes null through the as cast.
            return QueryRows("SELECT ID, Title FROM MasterSource ORDER BY ID")
                .Select(row => Tuple.Create(SQLiteValues.ToInt64(row[0]), row[1] as string)).ToList();
        }
    }
}
