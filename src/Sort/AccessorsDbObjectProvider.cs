using VELBELIO.Data.DF.DataObjects;
using System;

namespace VELBELIO.Data.NextDB.Sort
{
	/// <summary>
	/// Represents provider for loading of DbObjects by specified delegates.
	/// </summary>
	/// <typeparam name="DataObjectType">
	/// Type of Object, being returned by provider's accessor methods.
	/// </typeparam>
	internal class AccessorsDbObjectProvider<DataObjectType> : IDbObjectProvider<DataObjectType>
	{
		private Func<IDataObject, DataObjectType> _dbObjectAccessor = null;
		private Func<int, DataObjectType> _dbObjectAccessorById = null;

		/// <summary>
		/// Constructs provider using specified delegates.
		/// </summary>
		/// <param name="dbObjectAccessor"><see cref="Func{T, TResult}"/> for accessing by <see cref="IDataObject"/>delegate.</param>
		/// <param name="dbObjectAccessorById"><see cref="Func{T, TResult}"/> for accessing by id delegate.</param>
		public AccessorsDbObjectProvider(Func<IDataObject, DataObjectType> dbObjectAccessor, Func<int, DataObjectType> dbObjectAccessorById = null)
		{
			// Only the IDataObject accessor is required. The by-id accessor may be null, which
			// turns cached lookup off.
			if (dbObjectAccessor == null)
				throw new ArgumentNullException(nameof(dbObjectAccessor));

			_dbObjectAccessor = dbObjectAccessor;
			_dbObjectAccessorById = dbObjectAccessorById;
		}

		/// <summary>
		/// Returns DbObject by specified <see cref="IDataObject"/>.
		/// </summary>
		/// <param name="ido"><see cref="IDataObject"/> for returned object.</param>
		/// <returns>DbObject, built from <see cref="IDataObject"/>.</returns>
		public DataObjectType GetObjectByIDataObject(IDataObject ido)
		{
			return _dbObjectAccessor(ido);
		}

		/// <summary>
		/// returns cached DbObject by id (if provided and cached).
		/// </summary>
		/// <param name="idObject">Id of DbObject</param>
		/// <returns>cached DbObject by id or null if couldn't be returned from provider
		/// (in accordance with implementation of id accessor).</returns>
		public DataObjectType GetCachedObjectByID(int idObject)
		{
			// Without a by-id accessor this returns default(T): null for reference types and the
			// zero value for structs. The lists treat either as a cache miss and reload from the
			// row.
			DataObjectType result = default(DataObjectType);

			if (_dbObjectAccessorById != null)
			{
				result = _dbObjectAccessorById(idObject);
			}

			return result;
		}
	}
}
