/*
 * Creates nodes under a parent node and ties each to a media file, given either as an ID or as an
 * IDbMediaFile. Nodes are read back by media, by ID, or as the children of a parent.
 */
using System.Collections.Generic;
using static VELBELIO.Data.NextDB.NextDbUtil;
using VELBELIO.Data.DB;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
	/// <summary>Attention Wizard node (page) manager </summary>
  public interface IDbAWNodeManager : IDbDataManager
	{
		IDbAWNode CreateAWNode(IDbAWNode parentNode, long mediaFileID, DbAWNodeObjectType nodeType, long activeChildren, string payload);
		IDbAWNode CreateAWNode(IDbAWNode parentNode, IDbMediaFile mediaFile, DbAWNodeObjectType nodeType, long activeChildren, string payload);
		IDbAWNode GetNode(IMedia media);
		IDbAWNode GetNode(long parentId);
		IList<IDbAWNode> GetChildrenNodes(IDbAWNode parentAWNode);
	}  
}
