/*
 * Exposes a synchronized record's creation date through the wrapped data object's "CreateDate"
 * field.
 */
using VELBELIO.Data.DF.DataObjects;
using System;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Объект с датой создания объекта
	/// </summary>
	/// <seealso cref="NextDbSyncRecord" />
	public abstract class NextDbCreateSyncRecord : NextDbSyncRecord
	{
		#region Fields

		public const string ColumnTitleCreateDate = "CreateDate";

		#endregion

		#region Constructors

		internal NextDbCreateSyncRecord(IDataObject dbObj)
			: base(dbObj)
		{

		}

		#endregion

		#region Properties

		/// <summary>
		/// Дата создания
		/// </summary>
		public override DateTime CreateDate
		{
			// The cast unboxes directly, so a null or non-DateTime stored value throws instead of
			// converting.
			get { return (DateTime)DataObject.Fields[ColumnTitleCreateDate]; }
			set { DataObject.Fields[ColumnTitleCreateDate] = value; }
		}

		#endregion
	}
}
