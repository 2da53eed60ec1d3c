/*
 * Extends IDbDataObjectMetaData with the record's NextDbTrigger array and the obsolete
 * Compatibility_GetLongToIntColumns query.
 */
using VELBELIO.Data.DB;
using System;

namespace VELBELIO.Data.NextDB
{
	public interface IDbRecordMetaData : IDbDataObjectMetaData
	{
		NextDbTrigger[] Triggers { get; }
		[Obsolete("This function shouldn't be used in trigger functions after 2019-09-01")]
		int[] Compatibility_GetLongToIntColumns();
	} 
}
