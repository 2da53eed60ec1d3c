using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELBELIO.Data.NextDB.Sort
{
	/// <summary>
	/// Represents elements, sorted by provider and getting from DB as Custom selected - only sortable index and ID
	/// </summary>
	/// <typeparam name="DataObjectType">Type of element</typeparam>
	internal class CustomSelectionSortedList<DataObjectType> : ICustomSelectionSortedList<DataObjectType>
	{
		private ISortedDataProvider _sortedDataProvider = null;
		private ICustomSelectedSortedDataExtension _sortedDataProviderExt = null;
		private IDbObjectProvider<DataObjectType> _dbObjectProvider = null;
		/// <summary>
		/// Maps list index to object id for indexes already fetched. It holds only while sort and
		/// filter stay the same, and SortedListChanged empties it.
		/// </summary>
		private IDictionary<int, int> _cachedIdsForIndexes = null;
		private VELBELIO.Shared.IExceptionNotifyee _exceptionNotifyee = null;

		/// <summary>
		/// Constructs list using specified providers.
		/// </summary>
		/// <param name="sortedDataProvider">Provider of sorted data. Has to implement <see cref="ICustomSelectedSortedDataExtension"/> interface.</param>
		/// <param name="dbObjectProvider">Provider of database objects.</param>
		/// <param name="exceptionNotifyee">Exception notifiee</param>
		public CustomSelectionSortedList(ISortedDataProvider sortedDataProvider,
			IDbObjectProvider<DataObjectType> dbObjectProvider,
			VELBELIO.Shared.IExceptionNotifyee exceptionNotifyee = null)
		{
			if (sortedDataProvider == null)
				throw new ArgumentNullException("sortedDataProvider");

			if (dbObjectProvider == null)
				throw new ArgumentNullException("dbObjectProvider");

			_sortedDataProvider = sortedDataProvider;
			// The indexer reads single rows through this extension, so a provider without it is
			// rejected here.
			_sortedDataProviderExt = _sortedDataProvider as ICustomSelectedSortedDataExtension;
			if (_sortedDataProviderExt == null)
				throw new NotSupportedException(_sortedDataProvider.GetType().ToString());

			_dbObjectProvider = dbObjectProvider;
			_exceptionNotifyee = exceptionNotifyee;
			_cachedIdsForIndexes = new Dictionary<int, int>();
		}

		/// <summary>
		/// Returns element of list, specified by index
		/// </summary>
		/// <param name="index">Index in list.</param>
		/// <returns>Sorted element of list, corresponding to specified index.</returns>
		public DataObjectType this[int index]
		{
			get
			{
				DataObjectType result = default(DataObjectType);

				try
				{
					if (_cachedIdsForIndexes.ContainsKey(index))
					{
						result = _dbObjectProvider.GetCachedObjectByID(_cachedIdsForIndexes[index]);
					}

					// A null reference or a default struct counts as a miss. For example, a tuple
					// list with no by-id accessor always gets default back, so every read goes to
					// the row.
					if (result == null || (result.GetType().IsValueType && result.Equals(default(DataObjectType))))
					{
						var ido = _sortedDataProviderExt.GetCustomObjectByIndex(index);
						// A null row leaves the cache untouched, and the caller gets default.
						if (ido != null)
						{
							_cachedIdsForIndexes[index] = (int)(ido.ID);
							result = _dbObjectProvider.GetObjectByIDataObject(ido);
						}
					}
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}

				return result;
			}
		}

		/// <summary>
		/// Fetches range of sorted elements
		/// </summary>
		/// <param name="startIndex">Starting index in list</param>
		/// <param name="count">Count of elements in specified range</param>
		/// <returns>Range of sorted elements</returns>
		public IList<DataObjectType> FetchRange(int startIndex, int count)
		{
			List<DataObjectType> result = new List<DataObjectType>();

			try
			{
				// The result has as many items as the provider returned, which may be fewer than
				// count. A null row adds a default element at its position.
				var idos = _sortedDataProvider.FetchRange(startIndex, count);
				result.Capacity = idos.Count; ;
				for (int i = 0; i < idos.Count; i++)
				{
					DataObjectType customObject = default(DataObjectType);
					if (_cachedIdsForIndexes.ContainsKey(startIndex + i))
					{
						customObject = _dbObjectProvider.GetCachedObjectByID(_cachedIdsForIndexes[startIndex + i]);
					}

					if (customObject == null || (customObject.GetType().IsValueType && customObject.Equals(default(DataObjectType))))
					{
						var ido = idos[i];
						if (ido != null)
						{
							// The cache key is the absolute list index, so startIndex 20 and i 3
							// cache index 23.
							_cachedIdsForIndexes[startIndex + i] = (int)(ido.ID);
							customObject = _dbObjectProvider.GetObjectByIDataObject(ido);
						}
					}
					result.Add(customObject);
				}
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;
			}

			return result;
		}

		/// <summary>
		/// Gets index of element in list, specified by Id.
		/// </summary>
		/// <param name="itemId">Object Id.</param>
		/// <returns>Index of element in list, specified by Id.</returns>
		public int IndexOf(int itemId)
		{
			int result = -1;

			// The cache is scanned first, so only ids not yet fetched cost a provider query.
			foreach (var kvp in _cachedIdsForIndexes)
			{
				if (kvp.Value == itemId)
				{
					result = kvp.Key;
					break;
				}
			}

			if (result == -1)
			{
				try
				{
					result = (int)_sortedDataProvider.GetIndexByObjectId(itemId);
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns count of elements in list.
		/// </summary>
		public int Count
		{
			get
			{
				int result = 0;

				try
				{
					result = (int)(_sortedDataProvider.Count);
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}

				return result;
			}
		}

		/// <summary>
		/// Returns flag indicating, whether list contains element, specified by Id.
		/// </summary>
		/// <param name="itemId">Object Id.</param>
		/// <returns>Flag indicating, whether list contains element, specified by Id.</returns>
		public bool Contains(int itemId)
		{
			return IndexOf(itemId) != -1;
		}

		/// <summary>
		/// Gets object id in list, corresponding to specified index
		/// </summary>
		/// <param name="index">Index in list</param>
		/// <returns>Object id in list, corresponding to specified index</returns>
		public int GetObjectIdByIndex(int index)
		{
			int result = -1;

			if (_cachedIdsForIndexes.ContainsKey(index))
			{
				result = _cachedIdsForIndexes[index];
			}

			// Goes to the provider both for an uncached index and for a cached id of -1.
			if (result == -1)
			{
				try
				{
					result = (int)(_sortedDataProvider.GetObjectIdByIndex(index));
				}
				catch (DataIsNotAvailableException ex)
				{
					if (!HandleException(ex))
						throw;
				}
			}

			return result;
		}

		#region IDisposable members

		/// <summary>
		/// Destructs itself.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					try
					{
						_sortedDataProvider.Dispose();
						// Cleared only when Dispose succeeds; a handled failure still marks the
						// list disposed.
						_sortedDataProvider = null;
					}
					catch (DataIsNotAvailableException ex)
					{
						if (!HandleException(ex))
							throw;
					}
				}

				IsDisposed = true;
			}
		}

		#endregion

		/// <summary>
		/// Flag indicating, whether list is already destructed.
		/// </summary>
		public bool IsDisposed { get; private set; }

		protected ISortedDataProvider SortedDataProvider => _sortedDataProvider;
		protected virtual void SortedListChanged()
		{
			// Subclasses call this before changing filter or level, because the same index may
			// then hold a different object.
			_cachedIdsForIndexes.Clear();
		}

		public IList<int> GetOrderedIDs()
		{
			try
			{
				// Provider ids are long and are narrowed to int here.
				return _sortedDataProvider.GetOrderedIDs().Select(lVal => (int)lVal).ToList();
			}
			catch (Data.DF.DataObjectProvider.DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				return new List<int>();
			}
		}

		/// <summary>
		/// Returns true only when a notifyee took the exception. Callers then return their fallback
		/// (default, 0, -1 or an empty list) instead of rethrowing.
		/// </summary>
		protected bool HandleException(Exception exception)
		{
			if (exception == null || _exceptionNotifyee == null)
				return false;

			_exceptionNotifyee.HandleException(exception);

			return true;
		}

		public System.Threading.Tasks.Task<System.Collections.Generic.IList<long>> GetLongFieldValuesAsync(string fieldName)
		{
			try
			{
				// Returns a null task, not an empty list, when the provider lacks the field-values
				// extension.
				return (_sortedDataProvider as Data.DF.DataObjectProvider.Sorted.ISortedListGetFieldValuesExtension)?.GetLongFieldValuesAsync(fieldName);
			}
			catch (Data.DF.DataObjectProvider.DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;
			}

			return System.Threading.Tasks.Task.FromResult<IList<long>>(new List<long>());
		}

		public System.Threading.Tasks.Task<System.Collections.Generic.IList<int>> GetIntFieldValuesAsync(string fieldName)
		{
			try
			{
				return (_sortedDataProvider as Data.DF.DataObjectProvider.Sorted.ISortedListGetFieldValuesExtension)?.GetIntFieldValuesAsync(fieldName);
			}
			catch (Data.DF.DataObjectProvider.DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;
			}

			return System.Threading.Tasks.Task.FromResult<IList<int>>(new List<int>());
		}
	}
}
