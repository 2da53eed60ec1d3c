using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Managers.Extended.Data;
using VELBELIO.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
	/// <summary>
	/// Represents custom sorted elements of children-parents relationship info, getting from DB.
	/// </summary>
	internal class DbCustomChildRelationshipSortedList : CustomSelectionSortedList<ChildParentRelationshipInfo>, ICustomChildRelationshipSortedList
	{
		/// <summary>
		/// Constructs list using specified providers.
		/// </summary>
		/// <param name="sortedDataProvider">Provider of sorted data. Has to implement <see cref="ICustomSelectedSortedDataExtension"/> interface.</param>
		/// <param name="dbObjectProvider">Provider of database objects.</param>
		/// <param name="exceptionNotifyee">Exception notifiee</param>
		public DbCustomChildRelationshipSortedList(ISortedDataProvider sortedDataProvider,
			IDbObjectProvider<ChildParentRelationshipInfo> dbObjectProvider, IExceptionNotifyee exceptionNotifyee = null)
			: base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
		{
		}

		/// <summary>
		/// Returns sorted Family IDs of parents relations to which are combined in particular child list.
		/// </summary>
		public Task<IList<long>> GetOrederedChildRelatIdAsync()
		{
			// Field names go to the provider as text, so they must match its column names exactly.
			// Without the field-values extension the base returns a null task.
			return GetLongFieldValuesAsync("RelationID");
		}

		/// <summary>
		/// Returns sorted children's nature IDs of parents relations to which are combined in particular child list.
		/// </summary>
		public Task<IList<int>> GetOrederedChildNatureAsync()
		{
			// Same lookup as above, read as int values.
			return GetIntFieldValuesAsync("NatureId");
		}

	}
}
