/*
 * Wraps a person-group row, exposing its name, colour, group type, root person and four subgroup
 * identifiers as typed properties over the data object. It can be built with either a
 * dynamic-filter manager or a person-group manager. The chosen manager is returned as the data
 * manager and decides how the member list is loaded. Persons is fetched on first read and cached
 * on the instance. CreateDate and UpdateDate are plain auto-properties.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbPersonGroup : NextDbRecord, IDbPersonGroup
    {
        public static readonly NextDbPersonGroupMetaData MetaData = new NextDbPersonGroupMetaData();
        private readonly IDbDataManager _manager;
        private IEnumerable<long> _persons;

        /// <summary>
        /// Both constructors store their manager in the same field; its runtime type later steers
        /// the Persons lookup.
        /// </summary>
        public NextDbPersonGroup(IDataObject dataObj, IDbDynamicFilterManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        public NextDbPersonGroup(IDataObject dataObj, IDbPersonGroupManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        /// <summary>
        /// Kept only in memory on this object: the PersonGroup table defines no CreateDate or
        /// UpdateDate column, and neither property touches DataObject.
        /// </summary>
        public override DateTime CreateDate { get; set; }


        public override DateTime UpdateDate { get; set; }


        public int? Color
        {
            // ToNInt32 gives a nullable Color, while the subgroup getters below use ToInt32 and
            // return a plain int.
            get { return IntegralUnboxing.ToNInt32(DataObject["Color"]); }
            set { DataObject["Color"] = value; }
        }

        public string Name
        {
            get { return DataObject["Name"] as string; }
            set { DataObject["Name"] = value; }
        }

        public int SubgroupFFID
        {
            get { return IntegralUnboxing.ToInt32(DataObject["SubgroupFFID"]); }
            set { DataObject["SubgroupFFID"] = value; }
        }

        public int SubgroupFMID
        {
            get { return IntegralUnboxing.ToInt32(DataObject["SubgroupFMID"]); }
            set { DataObject["SubgroupFMID"] = value; }
        }

        public int SubgroupMFID
        {
            get { return IntegralUnboxing.ToInt32(DataObject["SubgroupMFID"]); }
            set { DataObject["SubgroupMFID"] = value; }
        }

        public int SubgroupMMID
        {
            get { return IntegralUnboxing.ToInt32(DataObject["SubgroupMMID"]); }
            set { DataObject["SubgroupMMID"] = value; }
        }

        public IEnumerable<long> Persons
        {
            // On first read, a dynamic-filter manager supplies the IDs through GetPersons with the
            // row ID. With any other manager, or when GetPersons returns null, the manager is cast
            // directly to IPersonGroup, which throws if it does not implement that interface. The
            // result is cached in _persons. A null result is not kept, so the lookup runs again on
            // the next read.
            get { return _persons ?? (_persons = (_manager as IDbDynamicFilterManager)?.GetPersons(((IReadonlyDataObject)DataObject).ID) ?? ((IPersonGroup)_manager).GetPersonsForGroup(((IReadonlyDataObject)DataObject).ID)); }
            // Replaces only the cached list; the row's columns are not changed.
            set { _persons = value; }
        }

        public DynamicFilterType GroupType
        {
            // The stored integer is cast to DynamicFilterType without a range check; the setter
            // stores the enum value itself.
            get { return (DynamicFilterType)IntegralUnboxing.ToInt32(DataObject["Type"]); }
            set { DataObject["Type"] = value; }
        }

        public long? RootPersonId
        {
            // The table declares RootPersonID as an Int column, and ToNInt64 widens it to a
            // nullable long.
            get { return IntegralUnboxing.ToNInt64(DataObject["RootPersonID"]);}
            set { DataObject["RootPersonID"] = value; }
        }
    }
}
