/*
 * Stores named application settings as rows through a settings data provider and caches each row
 * object by name after its first successful lookup. Typed properties read through TryGetValue or
 * Get and write through SetValue. SetValue creates a missing row, skips a write whose text is
 * unchanged, and saves; on a read-only database it writes nothing. Writes of the sync version and
 * the latest sync version can be suspended, keeping only the last value in a nullable field until
 * resume. Long list values are split across numbered settings of at most 1000 characters, and the
 * provider's latest-local-time notifications are re-raised from this manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbSettingsManager : DbDataManager, IDbSettingsManager, IDbDataManager
    {
        /// <summary>
        /// Lowest ID given to an inserted setting: CorrectIDValueBeforeInsert assigns it when the
        /// provider's MaxID is still below it and no ID was supplied.
        /// </summary>
        private const long FirstUserSettingsID = 2;

        public event EventHandler<EventArgs<DateTime>> LatestDateTimeLocalChanged;
        
        /// <summary>
        /// Serialises the miss path of Get, so two threads missing the same name do not both query
        /// the database or both insert a row for it.
        /// </summary>
        private readonly object _settingsLock = new object();
        /// <summary>
        /// Keyed by setting name and filled only by Get on a found or created row; nothing in this
        /// class removes an entry, so a cached object is reused for the manager's lifetime.
        /// </summary>
        private ConcurrentDictionary<string, IDbSetting> Settings { get; } = new ConcurrentDictionary<string, IDbSetting>();

        public DbSettingsManager(IVelbelioDatabaseNext nextDB, ISettingsProvider settingsProvider) : base(nextDB)
        {
            SettingsProvider = settingsProvider;
            // Subscribing here stores a delegate to this manager in the provider, so every
            // provider change reaches OnLatestDateTimeLocalChanged.
            SettingsProvider.LatestDateTimeLocalChanged += OnLatestDateTimeLocalChanged;
            OnProviderSetup(settingsProvider);
        }

        private void OnLatestDateTimeLocalChanged(object sender, EventArgs<DateTime> e)
        {
            // Passes the provider's sender and arguments through unchanged; the null-conditional
            // call means an event with no subscribers is simply dropped.
            LatestDateTimeLocalChanged?.Invoke(sender, e);
        }

        #region IProviderSetupHandler Members

        /// <summary>
        /// The base manager reads and writes setting rows through this provider.
        /// </summary>
        protected override IDataObjectProvider DataProvider => SettingsProvider;

        public ISettingsProvider SettingsProvider { get; }

        #endregion

        #region IDbDataManager Members

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.Setting;
        
        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }
        private NextDbSetting CreateDbDataObjectImpl(IDataObject ido)
        {
            return new NextDbSetting(ido, this);
        }
        #endregion

        #region IDbSettingsManager Members

        /// <summary>
        /// Never creates a row: returns null when no setting has this name.
        /// </summary>
        public IDbSetting Get(string name)
        {
            return Get(name, false);
        }

        /// <summary>
        /// Double-checked lookup: the unlocked check serves cached names cheaply, and the second
        /// check under the lock catches a row another thread added while this one waited. A null
        /// result is not cached, so a missing name is queried again on every call until a row
        /// exists.
        /// </summary>
        private IDbSetting Get(string name, bool createIfMissed)
        {
            IDbSetting obj;
            if (Settings.ContainsKey(name))
            {
                obj = Settings[name];
            }
            else
            {
                lock (_settingsLock)
                {
                    if (Settings.ContainsKey(name))
                    {
                        obj = Settings[name];
                    }
                    else
                    {
                        // Looks up the row whose Name column equals the given name, passed as a
                        // parameter rather than spliced into the filter text.
                        obj = GetObjectByFilter<IDbSetting>("Name = ?", name);

                        if (obj == null && createIfMissed)
                            obj = CreateSetting(name);

                        if (obj != null)
                            Settings[name] = obj;
                    }
                }
            }
            return obj;
        }
        
        /// <summary>
        /// A read-only database makes this return silently with no error. Otherwise the row is
        /// created if needed, and Save runs only when the new text differs by string equality. For
        /// example, setting "1" over a stored "1" writes nothing, but the row is still created if
        /// it was missing.
        /// </summary>
        public void SetValue(string name, string value)
        {
            if (NextDB.IsReadOnly)
            {
                return;
            }
            var obj = Get(name, true);
            // Do not allow duplicate values
            if (value == obj.Value) return;
            obj.Value = value;
            obj.Save();
            return;
        }

        private void SetValue(string name, int value)
        {
            // Invariant culture keeps the stored text independent of the current locale, so -5 is
            // always written as "-5".
            SetValue(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void SetValue(string name, long value)
        {
            // Long counterpart of the int overload, formatted the same way; the sync version
            // setters use it.
            SetValue(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A missing row yields 0 and false; the int comes from the row's IntValue, not from
        /// parsing here.
        /// </summary>
        private bool TryGetValue(string name, out int value)
        {
            var obj = Get(name);
            value = obj?.IntValue ?? 0;
            return obj != null;
        }

        /// <summary>
        /// A row that exists but holds null still returns true, so callers that need text check the
        /// value as well.
        /// </summary>
        public bool TryGetValue(string name, out string value)
        {
            var obj = Get(name);
            value = obj?.Value;
            return obj != null;
        }
        
        private IDbSetting CreateSetting(string name)
        {
            // CreateDate and UpdateDate get the same UTC instant, and the new row starts with an
            // empty string value.
            var now = DateTimeProvider.Instance.CurrentUTC;
            var initialValues = new Dictionary<string, object>
            {
                {"Name", name},
                {"StringValue", string.Empty},
                {"CreateDate", now},
                {"UpdateDate", now},
            };
            return InsertNewDataObject<IDbSetting>(initialValues);
        }

        public IDbSetting Get(int id)
        {
            // The cast throws if the base returns an object that is not a setting.
            return (IDbSetting)GetDataObject(id);
        }

        public IDbSetting InsertObject(object[] data)
        {
            return (IDbSetting)InsertDataObject(data);
        }

        public bool SaveObject(IDbSetting dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbSetting dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        #endregion

        #region IDbSettings Members

        /// <summary>
        /// Reference person ID to start sorting the people by direct genealogy relationships
        /// </summary>
        public int HomePerson
        {
            get
            {
                TryGetValue("HomePerson", out int value);
                return value;
            }
            set
            {
                // After storing the ID, the provider's current sync version is recorded as
                // LatestSyncVersion; while latest-sync updates are suspended, it only replaces the
                // pending value.
                SetValue("HomePerson", value);
                LatestSyncVersion = SettingsProvider.GetSyncVersion();
            }
        }

        /// <summary>
        /// Yourself person ID to start sorting the people by direct genealogy relationships
        /// </summary>
        public int YourselfPerson
        {
            get
            {
                // Falls back to HomePerson only when no row exists; a stored 0 is returned as 0.
                if (!TryGetValue("YourselfPerson", out int value))
                {
                    return HomePerson;
                }
                return value;
            }
            set
            {
                SetValue("YourselfPerson", value);
            }
        }

        public int CurrentPerson
        {
            get
            {
                TryGetValue("CurrentPerson", out int value);
                return value;
            }
            set
            {
                SetValue("CurrentPerson", value);
            }
        }

        public Sex HomePersonSex
        {
            get
            {
                // Both a missing row and an empty stored value yield Sex.Undefined.
                if (!TryGetValue("HomePersonSex", out string value))
                    return Sex.Undefined;

                return ConvertSettingToSex(value);
            }
            set
            {
                SetValue("HomePersonSex", ConvertSexToSetting(value));
            }
        }
        
        public string HomePersonName
        {
            get
            {
                if (!TryGetValue("HomePersonName", out string value))
                    return string.Empty;
                return value;
            }
            set
            {
                SetValue("HomePersonName", value);
            }
        }

        public System.Drawing.Image HomePersonPicture
        {
            get
            {
                if (!TryGetValue("HomePersonPicture", out string value))
                    return null;

                return ConvertSettingToImage(value);
            }
            set
            {
                // The picture is stored as base64 text; the getter accepts it with or without a
                // leading "base64:".
                SetValue("HomePersonPicture", ConvertImageToSetting(value));
            }
        }

        /// <summary>
        /// Last file location
        /// </summary>
        public Uri LastFileLocationUri
        {
            get
            {
                if (!TryGetValue("LastFileLocationURI", out string value))
                    return null;

                // A non-empty stored value that is not an absolute URI makes the Uri constructor
                // throw UriFormatException here.
                return ConvertSettingToUri(value);
            }
            set
            {
                // A null Uri stores a null value, which still creates the row.
                SetValue("LastFileLocationURI", ConvertUriToSetting(value));
            }
        }

        /// <summary>
        /// Last machine login
        /// </summary>
        public string LastMachine
        {
            get
            {
                // Null when the row is missing; the other plain string properties below behave the
                // same way.
                TryGetValue("LastMachine", out string value);
                return value;
            }
            set
            {
                SetValue("LastMachine", value);
            }
        }

        /// <summary>
        /// TreeVault last login
        /// </summary>
        public string LastTreeVaultLogin
        {
            get
            {
                TryGetValue("LastTreeVaultLogin", out string value);
                return value;
            }
            set
            {
                SetValue("LastTreeVaultLogin", value);
            }
        }

        /// <summary>
        /// TreeVault account
        /// </summary>
        public string TreeVaultAccount
        {
            get
            {
                TryGetValue("TreeVaultAccount", out string value);
                return value;
            }
            set
            {
                SetValue("TreeVaultAccount", value);
            }
        }

        /// <summary>
        /// TreeVault autoback option
        /// </summary>
        public string TreeVaultAutoBackup
        {
            get
            {
                TryGetValue("TreeVaultAutoBackup", out string value);
                return value;
            }
            set
            {
                SetValue("TreeVaultAutoBackup", value);
            }
        }

        /// <summary>
        /// TreeVault Sync Media
        /// </summary>
        public string TreeVaultIncludeMedia
        {
            get
            {
                // Reads and writes the key "TreeVaultSyncMedia", which differs from the property
                // name.
                TryGetValue("TreeVaultSyncMedia", out string value);
                return value;
            }
            set
            {
                SetValue("TreeVaultSyncMedia", value);
            }
        }

        public string TreeVaultMediaStartSyncing
        {
            get
            {
                TryGetValue("TreeVaultMediaStartSyncing", out string value);
                return value;
            }
            set
            {
                SetValue("TreeVaultMediaStartSyncing", value);
            }
        }

        /// <summary>
        /// Should "Still ofline" should be displayed if app could't establish network connection.
        /// </summary>
        public bool TreeVaultDisplayIsOfflineNotification
        {
            get
            {
                TryGetValue("TreeVaultDisplayIsOfflineNotification", out string value);
                // Defaults to true: only the exact text "0" gives false, so a missing row, "" or
                // "1" all give true.
                return value == null || value != "0";
            }
            set { SetValue("TreeVaultDisplayIsOfflineNotification", value ? "1" : "0"); }
        }

        public bool FilePrivatized
        {
            get
            {
                TryGetValue("FilePrivitized", out string value);
                // True only for the exact text "True"; "true", "1" or a missing row give false.
                // There is no setter, so this class never writes this value.
                return (value == bool.TrueString);
            }
        }

        public string ProjectId
        {
            get
            {
                TryGetValue("ProjectID", out string value);
                return value;
            }
            set
            {
                SetValue("ProjectID", value);
            }
        }

        public string AncestryTempTree
        {
            get
            {
                TryGetValue("AncestryTempTree", out string value);
                return value;
            }
            set
            {
                SetValue("AncestryTempTree", value);
            }
        }

        public long SyncVersion
        {
            get
            {
                // Reads from the provider, not from this manager's cache or pending field, so
                // during a suspension a value set here is not visible through this getter until
                // resume.
                return SettingsProvider.GetSyncVersion();
            }
            set
            {
                // A non-null pending field means updates are suspended: the value is held there
                // and replaces any earlier one. For example, suspend at 10, then set 11 and 12:
                // only 12 is written on resume.
                if (_pendingSyncVersion != null)
                    _pendingSyncVersion = value;
                else
                    SetValue("SyncVersion", value);
            }
        }

        // While suspended, the last value set waits here and is written on resume.
        private long? _pendingSyncVersion;
        private long? _pendingLatestSyncVersion;

        public void SuspendUpdateSyncVersion()
        {
            // Seeds the pending field with the current version, and that non-null value is what
            // marks the suspension; calling this again reseeds it from the provider.
            _pendingSyncVersion = SyncVersion;
        }

        public void ResumeUpdateSyncVersion()
        {
            var value = _pendingSyncVersion;
            // Cleared before the assignment so the SyncVersion setter writes through instead of
            // storing the value back into the pending field. Calling resume without a suspend does
            // nothing.
            _pendingSyncVersion = null;
            if (value != null)
                SyncVersion = value.Value;
        }

        public void SuspendUpdateLatestSyncUpdate()
        {
            // Same suspend scheme as SuspendUpdateSyncVersion, applied to LatestSyncVersion, which
            // the HomePerson setter also updates.
            _pendingLatestSyncVersion = LatestSyncVersion;
        }

        public void ResumeUpdateLatestSyncUpdate()
        {
            var value = _pendingLatestSyncVersion;
            // Cleared first for the same reason as in ResumeUpdateSyncVersion; the seeded value is
            // written back even if unchanged, and SetValue then skips the save.
            _pendingLatestSyncVersion = null;
            if (value != null)
                LatestSyncVersion = value.Value;
        }

        public long? CustomSyncVersion
        {
            get
            {
                // Kept by the provider itself, not as a named setting row.
                return SettingsProvider.CustomSyncVersion;
            }
            set
            {
                SettingsProvider.CustomSyncVersion = value;
            }
        }

        public string PersonsMru
        {
            get
            {
                TryGetValue("PersonsMRU", out string value);
                return value;
            }
            set
            {
                SetValue("PersonsMRU", value);
            }
        }

        public string RenameToFileName
        {
            get
            {
                TryGetValue("RenameToFileName", out string value);
                return value;
            }
            set
            {
                SetValue("RenameToFileName", value);
            }
        }

        public int RenameToFileNameRedBy
        {
            get
            {
                TryGetValue("RenameToFileNameRedBy", out int value);
                return value;
            }
            set
            {
                SetValue("RenameToFileNameRedBy", value);
            }
        }

        public string LastUsedPeopleSubWorkspace
        {
            get
            {
                TryGetValue("LastUsedPeopleSubWorkspace", out string value);
                return value;
            }
            set
            {
                SetValue("LastUsedPeopleSubWorkspace", value);
            }
        }

        public string Background
        {
            get
            {
                TryGetValue("Background", out string value);
                return value;
            }
            set
            {
                SetValue("Background", value);
            }
        }

        public int AutoRinPersonEnabled
        {
            get
            {
                TryGetValue("AutoRINPersonEnabled", out int value);
                return value;
            }
            set
            {
                SetValue("AutoRINPersonEnabled", value);
            }
        }

        public int AutoRinPersonOption {
            get
            {
                TryGetValue("AutoRINPersonOption", out int value);
                return value;
            }
            set
            {
                SetValue("AutoRINPersonOption", value);
            }
        }

        public string AutoRinPersonValue
        {
            get
            {
                TryGetValue("AutoRINPersonValue", out string value);
                return value;
            }
            set
            {
                SetValue("AutoRINPersonValue", value);
            }
        }


        public int AutoRinUnionEnabled
        {
            get
            {
                TryGetValue("AutoRINUnionEnabled", out int value);
                return value;
            }
            set
            {
                SetValue("AutoRINUnionEnabled", value);
            }
        }

        public int AutoRinUnionOption {
            get
            {
                TryGetValue("AutoRINUnionOption", out int value);
                return value;
            }
            set
            {
                SetValue("AutoRINUnionOption", value);
            }
        }

        public string AutoRinUnionValue
        {
            get
            {
                TryGetValue("AutoRINUnionValue", out string value);
                return value;
            }
            set
            {
                SetValue("AutoRINUnionValue", value);
            }
        }

        public string TasksFilteredCategoriesList
        {
            // Stored across numbered chunk settings named TasksFilteredCategoriesList0,
            // TasksFilteredCategoriesList1 and so on.
            get { return GetChunksValue("TasksFilteredCategoriesList"); }
            set { SetChunksValue("TasksFilteredCategoriesList", value); }
        }

        public string DuplicatePeopleList
        {
            get { return GetChunksValue("DuplicatePeopleList"); }
            set { SetChunksValue("DuplicatePeopleList", value); }
        }

        public string TreeSharingGuests
        {
            get
            {
                TryGetValue("TreeSharingGuests", out string value);
                return value;
            }
            set
            {
                SetValue("TreeSharingGuests", value);
            }
        }
        public int LastVisitedWS
        {
            get
            {
                // A missing row gives 1, while a stored 0 stays 0.
                if (!TryGetValue("LastVisitedWS", out int value))
                    value = 1;

                return value;
            }
            set
            {
                SetValue("LastVisitedWS", value);
            }
        }

        public IEnumerable<PersonID> TreeIndexDialogHiddenPersonsIds
        {
            get {
                if (TryGetValue("TreeIndexDialogHiddenPersonsIds", out string value))
                {
                    // Splits on commas and keeps only parts that parse as long. For example,
                    // "12,x,,7" yields IDs 12 and 7, and an empty stored string yields an empty
                    // array.
                    return value.Split(',')
                        .Where(id => long.TryParse(id, out _))
                        .Select(id => (PersonID)id)
                        .ToArray();
                }

                return Enumerable.Empty<PersonID>();
            }
            // A null collection is stored as an empty string, which reads back as no IDs.
            set { SetValue("TreeIndexDialogHiddenPersonsIds", string.Join(",", (value ?? new PersonID[0]).Select(id => id.ToString()).ToArray())); }
        }

        public IList<InvitedPersonInfo> TreeVaultInvitedGuests
        {
            get
            {
                List<InvitedPersonInfo> result = null;
                if (TryGetValue("TreeVaultInvitedGuests", out string value))
                {
                    // Populate fills members missing from the JSON with their declared default
                    // values, which pairs with the setter's Ignore. The result is null when the
                    // row is missing or holds the JSON text "null".
                    result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<InvitedPersonInfo>>(value, new Newtonsoft.Json.JsonSerializerSettings(){DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate});
                }

                return result;
            }
            set
            {
                // Ignore omits members holding default values to keep the text short; a null list
                // is serialized as "null".
                var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(value, new Newtonsoft.Json.JsonSerializerSettings(){DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore});

                SetValue("TreeVaultInvitedGuests", jsonString);
            }
        }

        public int[] ConnectWorkspaceLastLivingPersonsList
        {
            get {
                // Any failure, such as malformed JSON, is swallowed and the getter returns null. A
                // missing row or an empty string also gives null.
                try
                {
                    if (TryGetValue("ConnectWorkspaceLastLivingPersonsList", out string value))
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            return Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(value);
                        }
                    }
                }
                catch (Exception){}

                return null;
            }
            set
            {
                try
                {
                    var json = string.Empty;
                    // An empty array is stored as "", which the getter turns into null. A null
                    // array throws on Length and the catch swallows it, so nothing is written.
                    if (value.Length > 0)
                    {
                        // Sorts the caller's array in place before serializing, so equal sets
                        // store identical text and SetValue can skip unchanged writes.
                        Array.Sort(value);
                        json = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                    }
                    SetValue("ConnectWorkspaceLastLivingPersonsList", json);
                }
                catch (Exception){}
            }
        }

        public int ConnectWorkspaceLastCircleLevel
        {
            get
            {
                TryGetValue("ConnectWorkspaceLastCircleLevel", out int value);
                return value;
            }
            set
            {
                SetValue("ConnectWorkspaceLastCircleLevel", value);
            }
        }

        public bool RestoreGuestListAlertWasShown
        {
            get
            {
                TryGetValue("RestoreGuestListAlertWasShown", out string value);
                // Same default-true rule as TreeVaultDisplayIsOfflineNotification: only "0" reads
                // as false.
                return value == null || value != "0";
            }
            set { SetValue("RestoreGuestListAlertWasShown", value ? "1" : "0"); }
        }

        public long LatestSyncVersion
        {
            get
            {
                return SettingsProvider.GetLatestSyncVersion();
            }
            set
            {
                // Routed to the pending field while SuspendUpdateLatestSyncUpdate is in effect,
                // exactly like SyncVersion.
                if (_pendingLatestSyncVersion != null)
                    _pendingLatestSyncVersion = value;
                else
                    SetValue("LatestSyncVersion", value);
            }
        }

        public int ChangeMacroCommandMaxCount
        {
            get
            {
                TryGetValue("ChangeMacroCommandMaxCount", out string value);
                // The row text, which may be null when missing, is parsed by
                // ChangeMacroCommandCount, while the setter stores a plain int.
                return ChangeMacroCommandCount.ParseChangeMacroCommandMaxCount(value);
            }
            set
            {
                SetValue("ChangeMacroCommandMaxCount", value);
            }
        }

        public void InvalidateTotalMediaSize()
        {
            // Marks the cached total size as stale by writing "0"; the row is created if it does
            // not exist.
            SetValue("TotalMediaSizeValidityFlag", "0");
        }

        /// <summary>
        /// Setting ID should be greater or equal to 'FirstUserSettingsID'.
        /// </summary>
        /// <param name="initialValues"></param>
        protected override void CorrectIDValueBeforeInsert(IDictionary<string, object> initialValues)
        {
            // Applies only when the caller gave no ID. For example, with MaxID 0 the new row gets
            // ID 2, while with MaxID 5 the ID is left to the provider.
            if(!initialValues.ContainsKey("ID") && SettingsProvider.MaxID < FirstUserSettingsID)
            {
                initialValues["ID"] = FirstUserSettingsID;
            }
        }

        #region Tree Vault

        private static System.Drawing.Image ConvertSettingToImage(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            try
            {
                var encodingString = value;
                // The optional 7-character "base64:" prefix is stripped before decoding; invalid
                // base64 or image data falls to the catch and yields null.
                if (encodingString.StartsWith("base64:"))
                {
                    encodingString = encodingString.Substring(7);
                }
                return VELBELIO.Shared.ImageUtils.ImageFromBytes(Convert.FromBase64String(encodingString)) as System.Drawing.Image;
            }
            catch (Exception) { }

            return null;
        }
        private static string ConvertImageToSetting(System.Drawing.Image value)
        {
            // Set picture in db in base64 format
            return ImageUtils.GetBase64Image(value, false);
        }

        private static Sex ConvertSettingToSex(string value)
        {
            // Non-empty text is mapped by Shared.Utils.TranslateSex.
            return string.IsNullOrEmpty(value) ? Sex.Undefined : Shared.Utils.TranslateSex(value);
        }
        private static string ConvertSexToSetting(Sex value)
        {
            // Sex.Undefined and any other enum value are written as "U".
            switch (value)
            {
                case Sex.Male:
                    return "M";
                case Sex.Female:
                    return "F";
                default:
                case Sex.Undefined:
                    return "U";
            }
        }
        
        private static string ConvertUriToSetting(Uri uri)
        {
            // A null Uri gives null, and AbsoluteUri stores the escaped absolute form.
            return uri?.AbsoluteUri;
        }

        private static Uri ConvertSettingToUri(string value)
        {
            // Empty text or a null value yields null.
            return string.IsNullOrEmpty(value) ? null : new Uri(value, UriKind.Absolute);
        }

        /// <summary>
        /// In the first implementation, values had been stored as single settings value for any key.
        /// Now We are going to store value by chunks of 1000 characters length. 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private void SetChunksValue(string name, string value)
        {
            // Read-only databases are left untouched, matching SetValue.
            if (this.NextDB.IsReadOnly)
            {
                return;
            }
            // Clearing blanks the old chunks rather than deleting them. For example, a
            // 2500-character value leaves chunks 0 to 2; storing 800 characters then blanks all
            // three and rewrites chunk 0, so reading stops at the empty chunk 1. A null value
            // leaves only blank chunks, which read back as "".
            ClearChunksSetting(name);

            if (value != null)
            {
                StoreChunksSetting(name, value);
            }
        }
        private string GetChunksValue(string name)
        {
            var value = new System.Text.StringBuilder();
            // Reads name0, name1 and onward, stopping at the first chunk that is missing or empty,
            // so a missing setting reads as "".
            for (var i = 0; ; i++)
            {
                string str;
                if (!TryGetValue(name + i, out str) || string.IsNullOrEmpty(str))
                    break;
                value.Append(str);
            }
            return value.ToString();
        }
        private void ClearChunksSetting(string name)
        {
            // Blank rows still exist, so this walk covers every chunk ever written, not just those
            // of the last value.
            for (var i = 0; ; i++)
            {
                if (Get(name + i) == null)
                    break;
                SetValue(name + i, string.Empty);
            }
        }
        private void StoreChunksSetting(string name, string value)
        {
            if (value.Length == 0)
            {
                // Writes a blank chunk 0 so the row exists; GetChunksValue still reads the value
                // as "".
                SetValue(name + "0", string.Empty);
                return;
            }

            var i = 0;
            // For example, 2500 characters become chunks of 1000, 1000 and 500 under name0, name1
            // and name2.
            foreach (var chunk in GetChunks(value, 1000))
            {
                SetValue(name + i, chunk);
                i++;
            }
        }
        private static IEnumerable<string> GetChunks(string str, int maxChunkSize)
        {
            for (int i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }

        #endregion Tree Vault

        public IList<IDbSetting> GetAll()
        {
            return GetAll<IDbSetting>();
        }

        public IEnumerator<IDbSetting> EnumerateAllObjects()
        {
            // Wraps the provider's enumeration and builds a setting object for each row as it is
            // reached; it neither reads nor fills the by-name cache.
            var enumerator = new DbObjectsEnumerator<NextDbSetting>(this.DataProvider.EnumerateAllObjects().GetEnumerator(), CreateDbDataObjectImpl);
            return enumerator;
        }

        #endregion
    }
}
