/*
 * Declares the settings manager. Settings are read, written, saved and removed by name or id. Many
 * typed properties get and set values such as the home, current and yourself persons, sync
 * versions, account options, renaming and view state. Suspend and resume pairs pause updates to
 * the sync version and to the latest sync update, and one event reports changes to a latest local
 * date.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbSettingsManager : IDbDataManager
    {
        ISettingsProvider SettingsProvider { get; }

        /// <summary>
        /// Settings can be reached either by string name or by int id.
        /// </summary>
        IDbSetting Get(string name);
        IDbSetting Get(int id);
        /// <summary>
        /// Follows the Try pattern: the result is a bool and the value comes back through the out
        /// parameter.
        /// </summary>
        bool TryGetValue(string name, out string value);
        void SetValue(string name, string value);
        IDbSetting InsertObject(object[] data);
        bool SaveObject(IDbSetting dbDO);
        bool RemoveObject(IDbSetting dbDO);

        IList<IDbSetting> GetAll();
        IEnumerator<IDbSetting> EnumerateAllObjects();

        /// <summary>
        /// Stores the home person's sex, name and picture in addition to the int id held in
        /// HomePerson.
        /// </summary>
        Sex HomePersonSex { get; set; }
        string HomePersonName { get; set; }
        Image HomePersonPicture { get; set; }
        event EventHandler<EventArgs<DateTime>> LatestDateTimeLocalChanged;
        int HomePerson { get; set; }
        int YourselfPerson { get; set; }
        Uri LastFileLocationUri { get; set; }
        string LastMachine { get; set; }
        string LastTreeVaultLogin { get; set; }
        string TreeVaultAccount { get; set; }
        bool TreeVaultDisplayIsOfflineNotification { get; set; }
        int CurrentPerson { get; set; }
        long SyncVersion { get; set; }
        /// <summary>
        /// Nullable, unlike SyncVersion, so it can be left unset.
        /// </summary>
        long? CustomSyncVersion { get; set; }
        string PersonsMru { get; set; }
        /// <summary>
        /// These options are typed as strings, not bools.
        /// </summary>
        string TreeVaultAutoBackup { get; set; }
        string TreeVaultIncludeMedia { get; set; }
        string TreeVaultMediaStartSyncing { get; set; }
        string ProjectId { get; set; }
        string AncestryTempTree { get; set; }
        /// <summary>
        /// For both person and union, the Enabled and Option values are ints and the Value is a
        /// string.
        /// </summary>
        int AutoRinPersonEnabled { get; set; }
        int AutoRinPersonOption { get; set; }
        string AutoRinPersonValue { get; set; }
        int AutoRinUnionEnabled { get; set; }
        int AutoRinUnionOption { get; set; }
        string AutoRinUnionValue { get; set; }
        /// <summary>
        /// An int array that is read and replaced as a whole through the property.
        /// </summary>
        int[] ConnectWorkspaceLastLivingPersonsList { get; set; }
        string RenameToFileName { get; set; }
        int RenameToFileNameRedBy { get; set; }
        string LastUsedPeopleSubWorkspace { get; set; }
        string Background { get; set; }
        string TasksFilteredCategoriesList { get; set; }
        string DuplicatePeopleList { get; set; }
        string TreeSharingGuests { get; set; }

        long LatestSyncVersion { get; set; }

        void InvalidateTotalMediaSize();
        /// <summary>
        /// The suspend and resume calls come in pairs, one pair for the sync version and one for
        /// the latest sync update.
        /// </summary>
        void SuspendUpdateSyncVersion();
        void ResumeUpdateSyncVersion();
        void SuspendUpdateLatestSyncUpdate();
        void ResumeUpdateLatestSyncUpdate();
        int LastVisitedWS { get; set; }

        int ConnectWorkspaceLastCircleLevel { get; set; }

        /// <summary>
        /// Held as PersonID values rather than ints.
        /// </summary>
        IEnumerable<PersonID> TreeIndexDialogHiddenPersonsIds { get; set; }

        /// <summary>
        /// A typed list of InvitedPersonInfo, whereas TreeSharingGuests above is a plain string.
        /// </summary>
        IList<InvitedPersonInfo> TreeVaultInvitedGuests { get; set; }

        bool RestoreGuestListAlertWasShown { get; set; }

        int ChangeMacroCommandMaxCount { get; set; }
    }
}
