/*
 * Maintains rows that pair a person ID with an external ID under a provider ID, using the shared
 * DbDataManager base and a provider given to the constructor. New rows are built as a positional
 * value array and inserted. Lookups filter by ProviderID alone, or by PersonID together with
 * ProviderID.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbPersonExternalManager : DbDataManager, IDbPersonExternalManager
    {
        #region Fields

        private IPersonExternalProvider _personExternalProvider;

        #endregion

        public DbPersonExternalManager(IVelbelioDatabaseNext nextDB, IPersonExternalProvider personExternalProvider)
            : base(nextDB)
        {
            _personExternalProvider = personExternalProvider;
        }

        protected override IDataObjectProvider DataProvider => PersonExternalProvider;

        public IPersonExternalProvider PersonExternalProvider => _personExternalProvider;

        protected override IDbDataObjectMetaData MetaData
        {
            get
            {
                return NextDbUtil.PersonExternal;
            }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbPersonExternal(ido, this);
        }

        /// <summary>
        /// Values are positional: id, personId, providerId and externalId, then a null, two
        /// separate CurrentUTC reads and an empty string. Reordering them would store values in the
        /// wrong columns.
        /// </summary>
        public IDbPersonExternal CreatePersonExternal(int id, int personId, int providerId, string externalId)
        {
            object[] data = new object[]
            {
                id,
                personId,
                providerId,
                externalId,
                null,
                DateTimeProvider.Instance.CurrentUTC,
                DateTimeProvider.Instance.CurrentUTC,
                string.Empty
            };
            return CreateAndInsertDataObject<IDbPersonExternal>(data);
        }

        public IDbPersonExternal Get(int id)
        {
            return (IDbPersonExternal)GetDataObject(id);
        }

        public IDbPersonExternal InsertObject(object[] data)
        {
            return (IDbPersonExternal)InsertDataObject(data);
        }

        public bool SaveObject(IDbPersonExternal dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbPersonExternal dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IList<IDbPersonExternal> GetExternalPeople(int providerId)
        {
            KeyValuePair<string, object>[] filter = new KeyValuePair<string, object>[] {
                new KeyValuePair<string, object>("ProviderID", providerId)
            };

            // Returns every record for the provider, with no filter on person.
            return GetAll<IDbPersonExternal>(filter);
        }

        public int FindPersonExternal(int providerId, long internalId)
        {
            // internalId is matched against PersonID. The result is whatever ID
            // GetObjectIdByFilter yields for the first match of both columns.
            return GetObjectIdByFilter("PersonID = ? AND ProviderID = ?", new object[] { internalId, providerId });
        }
    }
}
