/*
 * Stores and reads the media file names attached to tree nodes, one row per file with a NodeID
 * column linking it to its node. Rows are wrapped as NextDbAWNodeMedia objects that receive this
 * manager and the node manager, so each media entry can reach back to its node.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbAWNodeMediaManager : DbDataManager, IDbAWNodeMediaManager
    {
        private readonly IAWNodeMediaProvider _awNodeMediaProvider;
        
        protected override IDataObjectProvider DataProvider
        {
            get { return _awNodeMediaProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.AWNodeMedia; }
        }

        public DbAWNodeMediaManager(IVelbelioDatabaseNext nextDB, IAWNodeMediaProvider awNodeMediaProvider)
            : base(nextDB)
        {
            _awNodeMediaProvider = awNodeMediaProvider;
            OnProviderSetup(_awNodeMediaProvider);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private IDbAWNodeMedia CreateDbDataObjectImpl(IDataObject ido)
        {
            // The node manager is read from NextDB on each wrap rather than stored in the
            // constructor, so it does not need to exist while this manager is being constructed.
            return new NextDbAWNodeMedia(ido, this, NextDB.DbAwNodeManager);
        }

        /// <summary>
        /// A null nodeId stores a row linked to no node; both dates share one timestamp, so
        /// CreateDate equals UpdateDate on insert.
        /// </summary>
        public IDbAWNodeMedia CreateAWNodeMedia(long? nodeId, string fileName)
        {
            var now = DateTimeProvider.Instance.CurrentUTC;
            var data = new Dictionary<string, object>()
            {
                {"NodeID", nodeId},
                {"FileName", fileName},
                {"CreateDate", now},
                {"UpdateDate", now}
            };

            return InsertNewDataObject<IDbAWNodeMedia>(data);
        }

        public IList<IDbAWNodeMedia> GetNodeMedia(int nodeId)
        {
            // Fetches every row whose NodeID equals nodeId and wraps each one the same way as
            // single loads.
            var objs = _awNodeMediaProvider.GetObjectsByFilter("NodeID = ?", nodeId);
            return objs.Select(CreateDbDataObjectImpl).ToList();
        }
    }
}
