/*
 * Manages tree nodes stored through an AW node data provider: it inserts them from a column
 * dictionary, loads one by ID or by the media file it points to, and lists a node's direct
 * children. Each loaded row is wrapped by CreateDbDataObjectImpl into a NextDbAWNode that also
 * holds this manager and the node-media and media-file managers taken from the database object.
 * Tree links live only in the ParentID column, so deeper levels are reached by calling
 * GetChildrenNodes again for each child.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbAWNodeManager : DbDataManager, IDbAWNodeManager
    {
        private readonly IAWNodeProvider _awNodeProvider;

        private readonly IDbAWNodeMediaManager _dbAwNodeMediaManager;
        private readonly IDbMediaFileManager _dbMediaFileManager;

        protected override IDataObjectProvider DataProvider
        {
            get { return _awNodeProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.AWNode; }
        }

        public DbAWNodeManager(IVelbelioDatabaseNext nextDB, IAWNodeProvider awNodeProvider)
            : base(nextDB)
        {
            _awNodeProvider = awNodeProvider;

            // Read from nextDB once here and handed to every node this manager wraps, so whatever
            // nextDB holds at this moment is what all nodes receive.
            _dbAwNodeMediaManager = nextDB.DbAwNodeMediaManager;
            _dbMediaFileManager = nextDB.DbMediaFileManager;

            // Runs after _awNodeProvider is assigned, so the DataProvider override already returns
            // it if the base class reads it during setup.
            OnProviderSetup(_awNodeProvider);
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private IDbAWNode CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbAWNode(ido, this, _dbAwNodeMediaManager, _dbMediaFileManager);
        }

        /// <summary>
        /// Overload for when only the media file ID is known; a null parentNode stores a null
        /// ParentID, giving a root node, and nodeType is stored by its enum name rather than its
        /// numeric value.
        /// </summary>
        public IDbAWNode CreateAWNode(IDbAWNode parentNode, long mediaFileID, DbAWNodeObjectType nodeType, long activeChildren, string payload)
        {
            // One timestamp read serves both date columns, so a new row always starts with
            // CreateDate equal to UpdateDate.
            var now = DateTimeProvider.Instance.CurrentUTC;
            var data = new Dictionary<string, object>()
            {
                {"ParentID", parentNode?.ID},
                {"MediaFileID", mediaFileID},
                {"ObjectType", nodeType.ToString()},
                {"ActiveChildren", activeChildren},
                {"Payload", payload},
                {"CreateDate", now},
                {"UpdateDate", now}
            };

            return InsertNewDataObject<IDbAWNode>(data);
        }

        /// <summary>
        /// Same columns as the ID overload, except that a null mediaFile also stores a null
        /// MediaFileID.
        /// </summary>
        public IDbAWNode CreateAWNode(IDbAWNode parentNode, IDbMediaFile mediaFile, DbAWNodeObjectType nodeType, long activeChildren, string payload)
        {
            var now = DateTimeProvider.Instance.CurrentUTC;
            var data = new Dictionary<string, object>()
            {
                {"ParentID", parentNode?.ID},
                {"MediaFileID", mediaFile?.ID},
                {"ObjectType", nodeType.ToString()},
                {"ActiveChildren", activeChildren},
                {"Payload", payload},
                {"CreateDate", now},
                {"UpdateDate", now}
            };

            return InsertNewDataObject<IDbAWNode>(data);
        }

        public IDbAWNode GetNode(IMedia media)
        {
            // The media's ID is matched against the MediaFileID column, so IMedia.ID must be the
            // media file's ID for a node to be found.
            var ido = _awNodeProvider.GetObjectByFilter("MediaFileID = ?", media.ID);
            return CreateDbDataObjectImpl(ido);
        }

        public IDbAWNode GetNode(long nodeId)
        {
            var ido = _awNodeProvider.GetObject(nodeId);
            return CreateDbDataObjectImpl(ido);
        }

        public IList<IDbAWNode> GetChildrenNodes(IDbAWNode parentAWNode)
        {
            // Only rows whose ParentID equals this node's ID are returned, so grandchildren are
            // not included.
            var ido = _awNodeProvider.GetObjectsByFilter("ParentID = ?", parentAWNode.ID);
            return ido.Select(CreateDbDataObjectImpl).ToList();
        }
    }
}
