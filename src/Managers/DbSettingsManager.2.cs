/*
 * Looks up settings by name and caches each one found or created in a concurrent dictionary, so
 * repeat lookups skip the database. A name that does not exist yet is created on demand with an
 * empty value. Inserts without an explicit ID are steered so the first user setting gets ID 2
 * while the table's highest ID is still below that. HomePerson is a setting whose text value holds
 * a person ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;

using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbSettingsManager : DbDataManager, IDbSettingsManager
    {
        private ISettingsProvider _settingsProvider;

        /// <summary>
        /// ID given to a new setting by CorrectIDValueBeforeInsert when the stored maximum is still
        /// below it.
        /// </summary>
        private const long FirstUserSettingsID = 2;

        /// <summary>
        /// Cache keyed by setting name, filled by Get and CreateSetting.
        /// </summary>
        ConcurrentDictionary<string, IDbSetting> Settings { get; } = new ConcurrentDictionary<string, IDbSetting>();

        /// <summary>
        /// Serializes cache misses so two threads asking for the same absent name do not both query
        /// and create it.
        /// </summary>
        private readonly object _settingsLock = new object();

        public DbSettingsManager(IVelbelioDatabaseNext nextDB, ISettingsProvider settingsProvider)
            : base(nextDB)
        {

            _settingsProvider = settingsProvider;
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return SettingsProvider; }
        }

        public ISettingsProvider SettingsProvider
        {
            get { return _settingsProvider; }
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Setting; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbSetting CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbSetting(ido, this);
        }

        #region IDbSettingsManager Members

        public IDbSetting Get(string name)
        {
            IDbSetting dbSetting;
            // Fast path without the lock. The check is repeated inside the lock because another
            // thread may have added the name in the meantime.
            if (Settings.ContainsKey(name))
            {
                dbSetting = Settings[name];
            }
            else
            {
                lock (_settingsLock)
                {
                    if (Settings.ContainsKey(name))
                    {
                        dbSetting = Settings[name];
                    }
                    else
                    {
                        // Looks up the row whose Name column equals the requested name, passing
                        // the name as the parameter.
                        dbSetting = base.GetObjectByFilter<IDbSetting>("Name = ?", name);
                        if (dbSetting == null)
                        {
                            dbSetting = CreateSetting(name);
                        }
                        if (dbSetting != null)
                        {
                            Settings[name] = dbSetting;
                        }
                    }
                }
            }
            return dbSetting;
        }

        private IDbSetting CreateSetting(string name)
        {
            // Inserts values in this order: ID 0, the name, an empty value, two current UTC dates
            // and an empty UID. The new setting is then cached under its name.
            IDbSetting setting = CreateAndInsertDataObject<IDbSetting>(
                0, name, string.Empty, DateTimeProvider.Instance.CurrentUTC, DateTimeProvider.Instance.CurrentUTC, string.Empty);
            Settings[name] = setting;
            return setting;
        }

        public IDbSetting Get(int id)
        {
            return (IDbSetting)base.GetDataObject(id);
        }

        public IDbSetting InsertObject(object[] data)
        {
            return (IDbSetting)base.InsertDataObject(data);
        }

        public bool SaveObject(IDbSetting dbDO)
        {
            return base.SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbSetting dbDO)
        {
            return base.RemoveDataObject(dbDO);
        }

        public int HomePerson
        {
            get
            {
                // Returns 0 when the setting is missing or its text does not parse as an int. For
                // example, "42" gives 42 and "abc" gives 0.
                IDbSetting dbSetting = Get("HomePerson");
                int personId = 0;
                if (dbSetting != null && Int32.TryParse(dbSetting.Value, out personId))
                {
                    return personId;
                }
                return 0;
            }
            set
            {
                var dbSetting = Get("HomePerson");
                // Compares through IntValue and saves only when the value changed, so setting the
                // same ID twice writes once.
                if (dbSetting.IntValue != value)
                {
                    dbSetting.IntValue = value;
                    dbSetting.Save();
                }
            }
        }
        #endregion

        protected override void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
        {
            // Acts only when no ID was supplied and the provider's MaxID is below 2, for example
            // an empty table or one holding only ID 1. Then ID 2 is assigned; in any other case
            // the insert picks the ID.
            if (!initialValues.ContainsKey("ID") && SettingsProvider.MaxID < FirstUserSettingsID)
            {
                initialValues["ID"] = FirstUserSettingsID;
            }
        }

        public IList<IDbSetting> GetAll()
        {
            return GetAll<IDbSetting>();
        }

        public IEnumerator<IDbSetting> EnumerateAllObjects()
        {
            // Wraps each raw item as a NextDbSetting while the enumerator is advanced.
            return new DbObjectsEnumerator<NextDbSetting>(DataProvider.EnumerateAllObjects(false).GetEnumerator(), CreateDbDataObjectImpl);
        }
    }
}
