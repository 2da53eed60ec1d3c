/*
 * Manages contact-detail records on top of the shared DbDataManager base. It supplies the
 * metadata, the provider and a factory that wraps each raw data object as a NextDbContactDetail
 * tied to this manager and to the database's contact manager. CreateContactDetail packs its
 * arguments into a dictionary keyed by column name, turns the thumbnail into bytes, and hands the
 * dictionary to the base insert routine. Every lookup first calls Commit on the provider so
 * pending changes are written before the filter query runs. Most lookups match rows on the
 * Provider and ProviderID pair.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using TaldaTor.Shared.Contacts;
using System.Drawing;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbContactDetailManager : DbDataManager, IDbContactDetailManager
    {
        #region Overrides of DbDataManager
        public DbContactDetailManager(IVelbelioDatabaseNext nextDB, IContactDetailProvider contactDetailProvider) 
            : base(nextDB)
        {
            _contactDetailProvider = contactDetailProvider;
            // The contact manager is read from the database once, here, and is then given to every
            // detail object built in CreateDbDataObjectImpl.
            _dbContactManager = nextDB.DbContactManager; 
        }

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.ContactDetail;
        protected override IDataObjectProvider DataProvider => _contactDetailProvider;

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        #endregion

        #region Implementation of IDbContactDetailManager
        /// <summary>
        /// Both the base-class override and GetContactDetailsByMatchedPersonId use this, so both
        /// paths yield the same concrete type.
        /// </summary>
        private NextDbContactDetail CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbContactDetail(ido, this, _dbContactManager);
        }

        public IDbContactDetail CreateContactDetail (string familyName, 
                                                     string givenName, 
                                                     string nameSuffix, 
                                                     string birthDate, 
                                                     string sex,
                                                     string notes,
                                                     long? preferredEmailContactID,
                                                     long? personID, 
                                                     ContactProvider provider, 
                                                     string providerID, 
                                                     string guestId,
                                                     ContactFlag flags = ContactFlag.None,
                                                     string invitationData = null,
                                                     Image thumbnail = null)
        {

            var initialValues = new Dictionary<string, object>();

            // Only a Bitmap reaches SaveThumbnail; any other Image subclass becomes null through
            // the as cast.
            byte[] jpegbytes = ImageUtils.SaveThumbnail(thumbnail as Bitmap);

            // Keys are column names; null arguments are stored as null entries rather than left
            // out of the dictionary.
            initialValues["FamilyName"] = familyName;
            initialValues["GivenName"] = givenName;
            initialValues["NameSuffix"] = nameSuffix;
            initialValues["BirthDate"] = birthDate;
            initialValues["Sex"] = sex;
            initialValues["Notes"] = notes;
            initialValues["PreferredEmailContactID"] = preferredEmailContactID;
            initialValues["PersonID"] = personID;
            initialValues["Provider"] = provider;
            initialValues["ProviderID"] = providerID;
            initialValues["GuestID"] = guestId;
            initialValues["Flags"] = flags;            
            initialValues["InvitationData"] = invitationData;
            initialValues["Thumbnail"] = jpegbytes;

            return InsertNewDataObject<IDbContactDetail>(initialValues);
        }


        public void CommitChangesNow()
        {
            _contactDetailProvider.Commit();
        }
        

        public bool ContainsContact(ContactProvider provider, string providerId)
        {
            _contactDetailProvider.Commit();
            // A match counts only when the returned id is greater than zero.
            return _contactDetailProvider.GetObjectIDByFilter("Provider = ? AND ProviderID = ? ", provider, providerId) > 0;
        }

        public void RemoveItemsWithoutSources()
        {
            _contactDetailProvider.Commit();
            // Each id is cast to int for GetDataObject, and the loaded record is then removed
            // through the base class.
            var ids = _contactDetailProvider.GetIDsWithoutSources();
            foreach (var id in ids)
            {
                var dbRecord = GetDataObject((int)id);
                RemoveDataObject(dbRecord);
            }
        }

        #endregion


        public long? GetPersonIdByProvider(ContactProvider provider, string providerId)
        {
            _contactDetailProvider.Commit();            
            var obj = _contactDetailProvider.GetObjectByFilter("Provider = ? AND ProviderID = ? ", provider, providerId);
            // When no row matches, the null-conditional index yields null, and that null goes to
            // FromDbToNInt64 for conversion to a nullable long.
            return IntegralUnboxing.FromDbToNInt64(obj?[nameof(IDbContactDetail.PersonID)]);
        }

        public string GetGuestIdByProvider(ContactProvider provider, string providerId)
        {
            _contactDetailProvider.Commit();
            var obj = _contactDetailProvider.GetObjectByFilter("Provider = ? AND ProviderID = ? ", provider, providerId);
            // The null-conditional operator short-circuits the whole chain, so the result is null
            // when no row matches the provider pair.
            return obj?[nameof(IDbContactDetail.GuestID)].ToString();
        }

        public IList<long> GetDetailsIdsForProviderAndProviderId(ContactProvider provider, string providerId)
        {
            _contactDetailProvider.Commit();
            // Unlike the two lookups above, which read a single row, this returns every matching
            // id.
            var ids = _contactDetailProvider.GetIdOfObjectsByFilter("Provider = ? AND ProviderID = ? ", false, provider, providerId);
            return ids;
        }


        public IEnumerable<IDbContactDetail> GetContactDetailsByMatchedPersonId(long? personID)
        {
            _contactDetailProvider.Commit();
            var cds = _contactDetailProvider.GetObjectsByFilter("PersonID=?", personID);
            // Select is lazy, so each wrapper is built only when the caller enumerates the result,
            // after the Commit above.
            return cds.Select(CreateDbDataObjectImpl);
        }

        private readonly IContactDetailProvider _contactDetailProvider;
        private readonly IDbContactManager _dbContactManager;
    }
}
