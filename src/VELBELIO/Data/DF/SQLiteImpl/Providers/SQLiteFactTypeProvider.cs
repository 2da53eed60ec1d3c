/*
 * Reads and sets the AUTOINCREMENT counter that SQLite keeps for this provider's table in
 * sqlite_sequence, using the base provider's query and execute helpers and the table named by the
 * metadata passed to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Fact types (the FactType table); ids below 1000 are the built-in types.</summary>
    public class SQLiteFactTypeProvider : SQLiteDataObjectProvider, IFactTypeProvider
    {
        public SQLiteFactTypeProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.FactType).Table)
        {
        }

        /// <summary>The table's AUTOINCREMENT counter (sqlite_sequence); the next id given is one above it.</summary>
        public long MaxAutoIncrementID
        {
            get
            {
                object value = QueryScalar("SELECT seq FROM sqlite_sequence WHERE name = ?", Table.TableName);
                // A table without a sqlite_sequence row, as before its first insert, reads as 0.
                return value == null ? 0 : SQLiteValues.ToInt64(value);
            }
            set
            {
                // Execute returns the rows changed, so 0 means no counter row exists yet and one
                // is inserted holding the value.
                if (Execute("UPDATE sqlite_sequence SET seq = ? WHERE name = ?", value, Table.TableName) == 0)
                {
                    Execute("INSERT INTO sqlite_sequence (name, seq) VALUES (?, ?)", Table.TableName, value);
                }
            }
        }
    }
}
