/*
 * Exposes one settings row as IDbSetting: a name with a string value that can also be read and
 * written as an int, plus creation and update dates. MakeData builds the raw field array for a new
 * setting, and the properties read and write the wrapped data object by column name.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	public sealed class NextDbSetting : NextDbRecord, IDbSetting
	{
		public const string ColumnTitleName = "Name";
		public const string ColumnTitleValue = "StringValue";
		public const string ColumnTitleCreateDate = "CreateDate";
		public const string ColumnTitleUpdateDate = "UpdateDate";

		private IDbSettingsManager _manager;

		public NextDbSetting(IDataObject dataObj, IDbSettingsManager manager)
			: base(dataObj)
		{
			_manager = manager;
		}

		protected override IDbRecordMetaData GetMetaData()
		{
			return MetaData;
		}

		public override IDbDataManager DbDataManager
		{
			get
			{
				return _manager;
			}
		}

		public static NextDbSettingMetaData MetaData = new NextDbSettingMetaData();

		/// <summary>
		/// Returns six values in row order: id, name, an empty value so that IntValue reads 0, the
		/// create and update times, and a null last slot. DateTime.UtcNow is read twice, so the two
		/// times can differ slightly.
		/// </summary>
		public static object[] MakeData(int id, string name)
		{
            return new object[]
			{
				id,
				name,
                string.Empty,
                DateTime.UtcNow,
                DateTime.UtcNow,
                null
			};
		}

		public override DateTime CreateDate
		{
			get
			{
				// Direct casts, so a null date field throws here instead of defaulting.
				return (DateTime)DataObject.Fields[ColumnTitleCreateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleCreateDate] = value;
			}
		}

		public override DateTime UpdateDate
		{
			get
			{
				return (DateTime)DataObject.Fields[ColumnTitleUpdateDate];
			}
			set
			{
				DataObject.Fields[ColumnTitleUpdateDate] = value;
			}
		}

		string IDbSetting.Name
		{
			get
			{
				// A null name reads as an empty string; there is no setter through the interface.
				return (string)DataObject.Fields[ColumnTitleName] ?? string.Empty;
			}
		}

		string IDbSetting.Value
		{
			get
			{
				return (string)DataObject.Fields[ColumnTitleValue] ?? string.Empty;
			}
			set
			{
				DataObject.Fields[ColumnTitleValue] = value;
			}
		}

		int IDbSetting.IntValue
		{
			get
			{
				try
				{
					// Empty or null gives 0 without parsing; "42" gives 42, while "abc"
					// (FormatException) and "3000000000" (OverflowException) are caught and also
					// give 0.
					return string.IsNullOrEmpty((string)DataObject.Fields[ColumnTitleValue]) ? 0 : Convert.ToInt32((string)DataObject.Fields[ColumnTitleValue]);
				}
				catch (FormatException) { }
                catch (OverflowException) { }
				return 0;
			}
			set
			{
				DataObject.Fields[ColumnTitleValue] = value.ToString();
			}
		}

		int IComparable.CompareTo(object obj)
		{
			IDbSetting o = (obj as IDbSetting);
			if (o != null)
			{
				// Orders settings by their ToString text; any non-setting, or null, throws
				// ArgumentException.
				return this.ToString().CompareTo(o.ToString());
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.AppendFormat("Object is not a(n) {0}", this.GetType().Name);
				throw new System.ArgumentException(sb.ToString());
			}
		}
	}
}
