/*
 * Presents one media file's links as an indexed list backed by an index data provider. Search
 * methods turn owner, fact or citation criteria into condition strings and return the provider's
 * first matching position. GetDataByIndex turns the row at a position into a MediaLinkData value.
 * The provider is owned and disposed here.
 */
using System;
using System.Collections.Generic;

using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Objects;
using System.Threading.Tasks;


namespace VELBELIO.Data.NextDB.Sort
{
	internal class DbMediaLinkSortedByOwnerList : IDbMediaLinkSortedByOwnerList, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Takes ownership of the provider. The media file ID is not read from rows but stamped
		/// into every returned MediaLinkData.
		/// </summary>
		public DbMediaLinkSortedByOwnerList(IIndexCustomDataProvider indexDataProvider, int mediaFileID)
		{
			_indexDataProvider = indexDataProvider;
			_mediaFileID = mediaFileID;
		}		

		#endregion

		#region Properties

		public int Count
		{
			get
			{
				if (_disposedValue)
					throw new ObjectDisposedException("DbMediaLinkSortedByOwnerList");
				return (int)_indexDataProvider.Count;
			}
		}

		#endregion

		#region Operations

		public MediaLinkData? GetDataByIndex(int index)
		{
			MediaLinkData? result = null;
			Dictionary<string, object> linkData = null;
			// Any exception while reading the row is swallowed, so an unreadable index yields a
			// null result.
			try
			{
				linkData = _indexDataProvider.GetDataByIndex(index);
			}
			catch(Exception)
			{
			}
			if (linkData != null)
			{
				var linkId = linkData["ID"].ToInt32();
				var ownerTableId = linkData["LinkTableID"].ToInt32();
				var ownerId = linkData["LinkID"].ToInt32();
				// A null FactID becomes 0, matching FindIndex, where factId 0 searches for FactID
				// IS NULL.
				var factId = linkData["FactID"].ToNInt32().GetValueOrDefault();
				// Title and sex stay null when the column holds no string.
				var text = linkData["TextRepres"] as string;
				var sex = linkData["PersonSex"] as string;
				result = new MediaLinkData(linkId, _mediaFileID, ownerTableId, ownerId, factId, text, sex);
			}
			return result;
		}

		public Task Update()
		{
			return _indexDataProvider.Update();
		}

		#endregion

		#region IDisposable Methods

		/// <summary>
		/// The flag makes repeated calls no-ops. Only the disposing path releases and clears the
		/// provider, after which Count throws ObjectDisposedException.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					if (_indexDataProvider != null)
					{
						_indexDataProvider.Dispose();
						_indexDataProvider = null;
					}
				}
				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#region Methods

		public int FindFirstFactIndex(int factId)
		{
			return (int)_indexDataProvider.FindFirstIndexByCondition($"FactID = {factId}");
		}

		public int FindFirstCitationIndex(int citationId)
		{
			// Citation links are matched by the source table's link-table ID plus the citation ID.
			return (int)_indexDataProvider.FindFirstIndexByCondition($"LinkTableID = {NextDbSourceMetaData.Table.LinkTableID} AND LinkID = {citationId}"); 
		}

		public int FindFirstPersonIndex(int personId)
		{
			return (int)_indexDataProvider.FindFirstIndexByCondition($"LinkTableID = {NextDbPersonMetaData.Table.LinkTableID} AND LinkID = {personId}");
		}

		public int FindIndex(int ownerId, int ownerTableId, int factId)
		{
			string condition = null;
			// Example: FindIndex(5, 3, 0) builds "LinkID = 5 AND LinkTableID = 3 AND FactID IS
			// NULL".
			if (factId == 0)
			{
				condition = $"LinkID = {ownerId} AND LinkTableID = {ownerTableId} AND FactID IS NULL";
			}
			else
			{
				condition = $"LinkID = {ownerId} AND LinkTableID = {ownerTableId} AND FactID = {factId}";
			}
			return (int)_indexDataProvider.FindFirstIndexByCondition(condition);
		}
		#endregion

		#region Fields
		IIndexCustomDataProvider _indexDataProvider;
		int _mediaFileID;
		bool _disposedValue;
		#endregion

	}
}

#region user code

namespace VELBELIO.Data.NextDB.Sort
{
	/// <summary>
	/// Immutable values for one link row, built by GetDataByIndex.
	/// </summary>
	public struct MediaLinkData
	{
		#region Properties

		public int MediaLinkId { get; }
		public int MediaFileId { get; }
		public int OwnerTableId { get; }
		public int OwnerId { get; }
		public int FactId { get; }
		public string Title { get; }
		public string PersonSex { get; }

		#endregion

		#region Constructors

		public MediaLinkData(int mediaLinkId, int mediaFileId, int ownerTableId, int ownerId, int factId, string title, string sex)
		{
			MediaLinkId = mediaLinkId;
			MediaFileId = mediaFileId;
			OwnerTableId = ownerTableId;
			OwnerId = ownerId;
			FactId = factId;
			Title = title;
			PersonSex = sex;
		}

		#endregion
	}
}
#endregion
