/*
 * Adds a NextDbTrigger array and a long-to-int column query to data-object metadata.
 */
using VELBELIO.Data.DB;


// ReSharper disable once CheckNamespace
namespace VELBELIO.Data.NextDB
{
	public interface IDbRecordMetaData : IDbDataObjectMetaData
	{
		NextDbTrigger[] Triggers { get; }
		int[] Compatibility_GetLongToIntColumns();
	}
}
