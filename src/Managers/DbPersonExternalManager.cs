using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    /// <summary>
    /// Has all methods that specifically deal with retaining exernal ids of people in Next db
    /// </summary>
    public class DbPersonExternalManager : DbDataManager, IDbPersonExternalManager
    {
        private IPersonExternalProvider _personExternalProvider;

        /// <summary>
        /// <param name="nextDB">Reference to the NextDB (usually the database provider)</param>
        /// <param name="personExternalProvider">Data object provider necessary for initialization</param>
        /// <exception cref="ArgumentNullException">The exception will be thrown if personExternalProvider is null</exception>
        /// </summary>
        public DbPersonExternalManager(IVelbelioDatabaseNext nextDB, IPersonExternalProvider personExternalProvider)
            : base(nextDB)
        {
            _personExternalProvider = personExternalProvider;
            OnProviderSetup(_personExternalProvider);
        }
        public IPersonExternalProvider PersonExternalProvider
        {
            get { return _personExternalProvider; }
        }

        #region DbDataManager methods overriding
        protected override IDataObjectProvider DataProvider
        {
            get { return PersonExternalProvider; }
        }

        protected override VELBELIO.Data.DB.IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.PersonExternal; }
        }

        protected override VELBELIO.Data.DB.IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return new NextDbPersonExternal(ido, this);
        }
        #endregion

        /// <summary>
        /// Values follow the PersonExternal column order: id, person, provider, external id, UID
        /// left null, create and modify dates set to the same UTC instant, the current sync
        /// version, and an empty final field.
        /// </summary>
        public IDbPersonExternal CreatePersonExternal(int id, int personId, int providerId, string externalId)
        {
            DateTime now = DateTimeProvider.Instance.CurrentUTC;

            object[] data = new object[] { 
                                      id, personId, providerId, externalId,
                                      null/*UID*/, now, now, NextDB.SyncVersionManager.Version, string.Empty
                                  };

            return CreateAndInsertDataObject<IDbPersonExternal>(data);
        }

        /// <summary>
        /// <see cref="IDbPersonExternalManager.GetObject"/>
        /// </summary>
        public IDbPersonExternal Get(int id)
        {
            return (IDbPersonExternal)GetDataObject(id);
        }

        /// <summary>
        /// <see cref="IDbPersonExternalManager.InsertObject"/>
        /// </summary>
        public IDbPersonExternal InsertObject(object[] data)
        {
            return (IDbPersonExternal)InsertDataObject(data);
        }

        /// <summary>
        /// <see cref="IDbPersonExternalManager.SaveObject"/>
        /// </summary>
        public bool SaveObject(IDbPersonExternal dbDO)
        {
            return SaveDataObject(dbDO);
        }
        
        /// <summary>
        /// <see cref="IDbPersonExternalManager.RemoveObject"/>
        /// </summary>
        public bool RemoveObject(IDbPersonExternal dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        public IList<IDbPersonExternal> GetExternalPeople(int providerId)
        {
            return GetAll<IDbPersonExternal>(new KeyValuePair<string, object>("ProviderID", providerId));
        }

        /// <summary>
        /// Returns the row id of the mapping for this person and provider, or -1 when there is
        /// none, which SetExternalId relies on. Placeholders bind in order, so internalId goes with
        /// PersonID and providerId with ProviderID.
        /// </summary>
        public int FindPersonExternal(int providerId, long internalId)
        {
            return GetObjectIdByFilter("PersonID = ? AND ProviderID = ?", internalId, providerId);
        }

        public void Flush(int providerId)
        {
            try
            {
                // DataIsNotAvailableException goes to HandleException and does not reach the
                // caller.
                _personExternalProvider.Flush(providerId);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Get the external id that is associated with the given internal id and provider
        /// </summary>
        public string GetExternalId(int providerId, int internalId)
        {
            // Stays null when the provider has no data and throws DataIsNotAvailableException.
            string externalId = null;
            try
            {
                externalId = _personExternalProvider.GetExternalId(providerId, internalId);
            }
            catch (DataIsNotAvailableException ex)
            {
                HandleException(ex);
            }

            return externalId;
        }

        /// <summary>
        /// Works as an upsert. An existing mapping gets the new id, or is deleted when externalId
        /// is null or empty. With no mapping, a row is created only for a non-empty id, so an empty
        /// id with no mapping does nothing.
        /// </summary>
        public void SetExternalId(int providerId, int internalId, string externalId)
        {
            // Check if the mapping from the internal id to external id already exists
            int objectId = FindPersonExternal(providerId, internalId);
            if (objectId != -1)
            {
                IDbPersonExternal dbPersonExternal = Get(objectId);

                if ( !string.IsNullOrEmpty(externalId))
                {
                    dbPersonExternal.ExternalId = externalId;
                    dbPersonExternal.Save();
                }
                else
                {
                    // The external id is removed, delete the DbPersonExternal entry
                    RemoveObject(dbPersonExternal);
                }

                // Returning here keeps the create branch below from adding a second mapping for
                // the same person and provider.
                return;
            }

            if ( !string.IsNullOrEmpty(externalId))
            {
                // internalId becomes the PersonID column. The new row is saved at once.
                CreatePersonExternal(0, internalId, providerId, externalId).Save();
            }
        }
    }
}
