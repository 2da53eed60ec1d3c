/*
 * Describes the SourceLink table: column index constants, a thirteen-column schema, no links and
 * one update trigger aimed at facts, all exposed through IDbRecordMetaData. The schema, links and
 * triggers are static, while the long-to-int column array is built lazily for each instance. The
 * explicit interface members read the static fields directly. LinkData starts as an empty array,
 * so the link list is never null.
 */
using System;
using VELBELIO.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
	public class NextDbSourceLinkMetaData : IDbRecordMetaData
	{
		#region Public Fields

		/// <summary>
		/// These are positions in the TableData column array. The Source metadata's trigger and
		/// link refer to ColumnSourceID (3), so renumbering it also changes their behavior.
		/// </summary>
		public const int ColumnId = 0;
		public const int ColumnLinkID = 1;
		public const int ColumnLinkTableID = 2;
		public const int ColumnSourceID = 3;
		public const int ColumnIsSource = 4;
		public const int ColumnStars = 5;
		public const int ColumnCalcFlags = 6;
		public const int ColumnCalculated = 7;
		public const int ColumnJustification = 8;
		public const int ColumnExternalID = 9;
		public const int ColumnCreateDate = 10;
		public const int ColumnUpdateDate = 11;
		public const int ColumnUID = 12;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Lists ColumnId, ColumnLinkID and ColumnSourceID (0, 1 and 3); LinkTableID, Stars and
		/// CalcFlags are long columns that are left out. The array is built on the first call and
		/// reused.
		/// </summary>
		public int[] Compatibility_GetLongToIntColumns()
		{
			if (_rowDataLong2IntComns == null)
			{
				_rowDataLong2IntComns = new int[] 
				{
					ColumnId, 
					ColumnLinkID, 
					ColumnSourceID, 
				};
			}
			return _rowDataLong2IntComns;
		}

		#endregion Public Methods

		#region Private Fields

		private static VELBELIO.Data.DB.DbTable TableData = new NextDbTable(
				"SourceLink",
				"SourceLinks",
				new VELBELIO.Data.DB.DbColumn[]
					{
						new VELBELIO.Data.DB.DbColumn("ID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false },
						new VELBELIO.Data.DB.DbColumn("LinkID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("LinkTableID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("SourceID", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("IsSource", ColumnType.Boolean, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Stars", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("CalcFlags", ColumnType.Long, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Calculated", ColumnType.Boolean, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("Justification", ColumnType.Memo, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("ExternalID", ColumnType.String, 250, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("CreateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("UpdateDate", ColumnType.DateTime, 0, VELBELIO.Data.DB.IndexType.Unique, VELBELIO.Data.DB.LoadType.Eager),
						new VELBELIO.Data.DB.DbColumn("UID", ColumnType.String, 0, VELBELIO.Data.DB.IndexType.None, VELBELIO.Data.DB.LoadType.Eager) { AllowDBNull = false },
					});

		/// <summary>
		/// An empty array rather than null, so the Link getter returns it as is without any lazy
		/// setup.
		/// </summary>
		private static VELBELIO.Data.DB.DbLink[] LinkData = new VELBELIO.Data.DB.DbLink[] { };

		private static NextDbTrigger[] _triggers;

		private int[] _rowDataLong2IntComns;

		#endregion Private Fields

		#region Private Properties

		private static NextDbTrigger[] Triggers
		{
			get
			{
				if (_triggers == null)
				{
					// On update, touches Fact rows selected by the filter, which pairs Fact column
					// 0 with this row's LinkID. The behavior maps ColumnLinkID to destination
					// ColumnUID (12) and uses the current date and time as the value. The array is
					// built once and reused.
					_triggers = new NextDbTrigger[]
					{
						// SourceLink update - touch the linked facts.
						new NextDbTrigger
						{
							DataObject = NextDbUtil.Fact,
							Operation = TriggerOperation.Update,
							Filter = new TriggerFilter { Criteria = new Tuple<int, int, TriggerDataOption>[] { new Tuple<int, int, TriggerDataOption>(0, ColumnLinkID, TriggerDataOption.Current) } },
							Behaviors = new TriggerBehavior[]
							{
								new TriggerBehavior { SourceColumn = ColumnLinkID, DestinationColumn = ColumnUID, Transform = (c, d) => c.CurrentDateTime},
							}
						},
					};
				}
				return _triggers;
			}
		}

		#endregion Private Properties

		public static DbTable Table
		{
			get
			{
				return TableData;
			}
		}

		DbTable IDbDataObjectMetaData.Table
		{
			get
			{
				return TableData;
			}
		}

		DbLink[] IDbDataObjectMetaData.Link
		{
			get
			{
				return LinkData;
			}
		}

		NextDbTrigger[] IDbRecordMetaData.Triggers
		{
			get
			{
				return Triggers;
			}
		}
	}
}
