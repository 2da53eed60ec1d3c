using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Objects;
using System;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
	/// <summary>
	/// Represents list of database media-link objects, sorted by provider
	/// </summary>
	internal class DbMediaLinkSortedByOwnerList : IDbMediaLinkSortedByOwnerList
	{
		private IIndexCustomDataProvider _indexDataProvider = null;
		private int _mediaFileID = 0;

		/// <summary>
		/// Flag, indicating, whether current instance is disposed
		/// </summary>
		private bool _disposedValue = false;

		/// <summary>
		/// Constructs list using specified provider
		/// </summary>
		/// <param name="indexDataProvider">Provider of index data</param>
		public DbMediaLinkSortedByOwnerList(IIndexCustomDataProvider indexDataProvider, int mediaFileID)
		{
			_indexDataProvider = indexDataProvider;
			_mediaFileID = mediaFileID;
		}

		/// <summary>
		/// I.f. - Returns count of elements in list
		/// </summary>
		public int Count
		{
			get
			{
				if(_disposedValue)
					throw new ObjectDisposedException(nameof(DbMediaLinkSortedByOwnerList));

				// Count is the only member that checks for disposal.
				return (int)(_indexDataProvider.Count);
			}
		}

		public MediaLinkData? GetDataByIndex(int index)
		{
			MediaLinkData? result = null;

			System.Collections.Generic.Dictionary<string, object> dataObj = null;

			// A provider failure of any kind leaves dataObj null, so the method returns null
			// instead of throwing.
			try
			{
				dataObj = _indexDataProvider.GetDataByIndex(index);
			}
			catch (Exception)
			{
			}

			if (dataObj != null)
			{
				// The row's ID becomes the link id, while LinkID becomes the owner id.
				Int32 linkID = dataObj["ID"].ToInt32();
				Int32 tableID = dataObj["LinkTableID"].ToInt32();
				Int32 linkId = dataObj["LinkID"].ToInt32();
				// A missing fact becomes 0, which matches FindIndex, where factId 0 searches for
				// FactID IS NULL.
				Int32 factID = dataObj["FactID"].ToNInt32() ?? 0;
				string textRepres = dataObj["TextRepres"] as string;
				string personSex = dataObj["PersonSex"] as string;

				result = new MediaLinkData(
					mediaLinkId: linkID,
					mediaFileId: _mediaFileID,
					ownerTableId: tableID,
					ownerId: linkId,
					factId: factID,
					title: textRepres,
					sex: personSex);
			}

			return result;
		}

		public Task Update()
		{
			return _indexDataProvider.Update();
		}

		#region IDisposable members

		protected virtual void Dispose(bool disposing)
		{
			if(!_disposedValue)
			{
				if(disposing)
				{
					if(_indexDataProvider != null)
					{
						_indexDataProvider.Dispose();
						_indexDataProvider = null;
					}
				}

				_disposedValue = true;
			}
		}

		/// <summary>
		/// Destructs itself.
		/// </summary>
		public void Dispose()
		{
			// There is no finalizer, so the provider is released only through this call.
			Dispose(disposing: true);
		}

		#endregion

		/// <summary>
		/// finds index corresponding to first fact linked to current list object
		/// </summary>
		/// <param name="factId">ID of that fact</param>
		/// <returns>index corresponding to first fact linked to current list object</returns>
		public int FindFirstFactIndex(int factId)
		{
			return (int)_indexDataProvider.FindFirstIndexByCondition($"FactID = {factId}");
		}

		/// <summary>
		/// finds index corresponding to first citation linked to current list object
		/// </summary>
		/// <param name="citationId">ID of that citation</param>
		/// <returns>index corresponding to first citation linked to current list object</returns>
		public int FindFirstCitationIndex(int citationId)
		{
			// An owner is identified by its table id together with its row id.
			return (int)_indexDataProvider.FindFirstIndexByCondition($"LinkTableID = {NextDbSourceMetaData.Table.LinkTableID} AND LinkID = {citationId}");
		}

		/// <summary>
		/// finds index corresponding to first person linked to current list object
		/// </summary>
		/// <param name="personId">ID of that person</param>
		/// <returns>index corresponding to first person linked to current list object</returns>
		public int FindFirstPersonIndex(int personId)
		{
			return (int)_indexDataProvider.FindFirstIndexByCondition($"LinkTableID = {NextDbPersonMetaData.Table.LinkTableID} AND LinkID = {personId}");
		}

		/// <summary>
		/// finds index corresponding to object by ownerId, owner's table id and factId
		/// </summary>
		/// <param name="ownerId">ID of object's owner</param>
		/// <param name="ownerTableId">ID of object's owner's table</param>
		/// <param name="factId">ID of object's fact</param>
		/// <returns>if not equals 0, index corresponding to object by ownerId, owner's table id and factId</returns>
		public int FindIndex(int ownerId, int ownerTableId, int factId)
		{
			string condition = null;
			// 0 means no fact. Such links hold NULL in FactID, which an equality test would not
			// match.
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
	}
}
