/*
 * Manages fact type records on top of the shared DbDataManager base. It supplies the provider, the
 * metadata and the wrapper factory that the base class relies on, and its public calls cast the
 * base results to IDbFactType. When an insert carries no ID and the provider's highest ID is still
 * below 1001, the new record receives ID 1001, so automatically numbered records begin there.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using TaldaTor.Shared.Interfaces;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbFactTypeManager : DbDataManager, IDbFactTypeManager
    {
        /// <summary>
        /// Lowest ID given to a fact type inserted without an explicit ID while the provider's
        /// highest ID is below this value; see CorrectIDValueBeforeInsert.
        /// </summary>
        private const long FirstUserFactID = 1001;

        private IFactTypeProvider _factTypeProvider;

        public event System.EventHandler<DataEventArgs> FactTypeSaved;

        public DbFactTypeManager(IVelbelioDatabaseNext nextDB, IFactTypeProvider factProvider)
            : base(nextDB)
        {
            _factTypeProvider = factProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return FactTypeProvider; }
        }

        public IFactTypeProvider FactTypeProvider
        {
            get { return _factTypeProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return VELBELIO.Data.NextDB.NextDbUtil.FactType; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

		private NextDbFactType CreateDbDataObjectImpl(IDataObject ido)
		{
			return new NextDbFactType(ido, this);
		}

        public IDbFactType CreateFactType()
        {
            // Values are passed positionally: zeros, empty strings, one null and the current UTC
            // time twice, so their order must match what the base insert expects for this table.
            return CreateAndInsertDataObject<IDbFactType>(0, string.Empty, string.Empty, string.Empty, 0, 0, string.Empty, null, DateTimeProvider.Instance.CurrentUTC, DateTimeProvider.Instance.CurrentUTC, string.Empty);
        }

        public IDbFactType Get(int id)
        {
            return (IDbFactType)GetDataObject(id);
        }

        public new IDbFactType InsertObject(object[] data)
        {
            return (IDbFactType)InsertDataObject(data);
        }

        public new bool SaveObject(IDbFactType dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public new bool RemoveObject(IDbFactType dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        protected override void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
        {
            // The ID is set only when the caller gave none and MaxID is under 1001: with MaxID 0
            // or 57 the record gets 1001, while with MaxID 1500 the base class picks the ID. The
            // base call runs in every case.
            if (!initialValues.ContainsKey("ID") && FactTypeProvider.MaxID < FirstUserFactID)
            {
                initialValues["ID"] = FirstUserFactID;
            }
            base.CorrectIDValueBeforeInsert(initialValues);
        }

        public IList<IDbFactType> FindAllWithFactTypeInfo(FactTypeInfo info)
        {
            // Bitwise filter: a row matches when FactClass shares at least one bit with the flag,
            // e.g. FactClass 6 with info 2 gives 2 > 0; a null result is turned into an empty
            // list.
            IList<IDbFactType> retVal = this.GetObjectsByFilter<IDbFactType>("(FactClass & ?) > 0", new object[] { (int)info });
            if (retVal == null)
            {
                retVal = new List<IDbFactType>();
            }
            return retVal;
        }

        public IList<IDbFactType> GetAll()
        {
            return this.GetAll<IDbFactType>();
        }

        public IEnumerable<IDbFactType> EnumerateAllObjects()
        {
            // Pairs the provider's enumeration of raw objects with Get<IDbFactType>, which turns
            // each raw object into a typed wrapper.
            return new Utils.DbObjectsEnumerable<IDbFactType>(
                DataProvider.EnumerateAllObjects(false),
                Get<IDbFactType>
            );
        }
    }
}
