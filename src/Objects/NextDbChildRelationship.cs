/*
 * Exposes one child-relationship row as IDbChildRelationship by reading and writing the wrapped
 * data object's fields by column name. The manager passed to the constructor is returned as
 * DbDataManager, and the Relationship getter goes through it to the relationship manager to load
 * the linked record. Instances order themselves by their ChildOrder field.
 */
using System;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
	public sealed class NextDbChildRelationship : NextDbUpdateCreateSyncRecord, IDbChildRelationship
	{
		public const string ColumnTitlePersonId = "PersonID";
		public const string ColumnTitleRelationshipId = "RelationshipID";
		public const string ColumnTitleNature1 = "Nature1";
		public const string ColumnTitleNature2 = "Nature2";
		public const string ColumnTitleChildOrder = "ChildOrder";
		public const string ColumnTitlePrivate = "Private";
		public const string ColumnTitlePreferred = "Preferred";
		public const string ColumnTitleUID = "UID";

		private IDbChildRelationshipManager _manager;

		public NextDbChildRelationship(IDataObject dataObj, IDbChildRelationshipManager manager)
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

		public static NextDbChildRelationshipMetaData MetaData = new NextDbChildRelationshipMetaData();

        int IDbChildRelationship.PersonId
		{
			get
			{
                return (int)DataObject.Fields[ColumnTitlePersonId].ToInt32();
			}

			set
			{
				// Person and relationship ids are boxed as Int64 on write, while Nature1, Nature2
				// and ChildOrder below are stored as plain int.
				DataObject.Fields[ColumnTitlePersonId] = (Int64)value;
			}
		}

		int IDbChildRelationship.RelationshipId
		{
			get
			{
				return (int)DataObject.Fields[ColumnTitleRelationshipId].ToInt32();
            }

			set
			{
				DataObject.Fields[ColumnTitleRelationshipId] = (Int64)value;
			}
		}

		IDbRelationship IDbChildRelationship.Relationship
		{
			get
			{
                // Looks the relationship up on every read from the stored RelationshipId through
                // the owning database's relationship manager; nothing is cached on this object.
                return ((IDbManagersProvider)DbDataManager.NextDB).DbRelationshipManager.Get(
                    (int)DataObject.Fields[ColumnTitleRelationshipId].ToInt32());
			}
            set
            {
                // A null relationship stores 0; the 0L literal makes the conditional a long, in
                // step with the Int64 the RelationshipId setter writes.
                DataObject.Fields[ColumnTitleRelationshipId] = 
                    value == null ? 0L : value.ID;
            }
        }

		int IDbChildRelationship.Nature1
		{
            get 
            {
                return (int)DataObject.Fields[ColumnTitleNature1].ToInt32();
            }

			set
			{
				DataObject.Fields[ColumnTitleNature1] = value;
			}
		}

        int IDbChildRelationship.Nature2
		{
			get
			{
                return (int)DataObject.Fields[ColumnTitleNature2].ToInt32();
            }

			set
			{
				DataObject.Fields[ColumnTitleNature2] = value;
			}
		}

		int IDbChildRelationship.Order
		{
			get
			{
                return (int)DataObject.Fields[ColumnTitleChildOrder].ToInt32();
            }

			set
			{
				DataObject.Fields[ColumnTitleChildOrder] = value;
			}
		}

		bool IDbChildRelationship.Private
		{
			get
			{
                // A direct unboxing cast, so a null or non-bool field throws here, unlike
                // Preferred below.
                return (bool)DataObject.Fields[ColumnTitlePrivate];
			}

			set
			{
				DataObject.Fields[ColumnTitlePrivate] = value;
			}
		}

		bool IDbChildRelationship.Preferred
		{
			get
			{
                // Falls back to false when the field is null or holds something other than a bool.
                return DataObject.Fields[ColumnTitlePreferred] as bool? ?? false;
            }

			set
			{
				DataObject.Fields[ColumnTitlePreferred] = value;
			}
		}

		int System.IComparable.CompareTo(object obj)
		{
			// Compares this ChildOrder with the other's Order, e.g. 2 against 5 gives a negative
			// result; any object that is not an IDbChildRelationship, null included, gets an
			// ArgumentException.
			IDbChildRelationship o = (obj as IDbChildRelationship);
			if (o != null)
			{
				return DataObject.Fields[ColumnTitleChildOrder].ToInt32().CompareTo(o.Order);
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
