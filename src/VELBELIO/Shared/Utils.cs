using System;
using System.Collections.Generic;
using System.Globalization;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Small shared helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Settings that hold view or session state and so are not shown as history.
        /// </summary>
        private static readonly HashSet<string> _settingsIgnoredInChangeLog = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CurrentPerson", "PersonsMRU", "LastVisitedWS", "LastUsedPeopleSubWorkspace", "LastTreeVaultLogin",
            "LastMachine", "LastFileLocationURI", "TreeIndexDialogHiddenPersonsIds", "TasksFilteredCategoriesList",
            "ConnectWorkspaceLastLivingPersonsList", "ConnectWorkspaceLastCircleLevel", "DuplicatePeopleList",
            "SyncVersion", "LatestSyncVersion", "TotalMediaSizeValidityFlag", "RestoreGuestListAlertWasShown",
            "TreeVaultDisplayIsOfflineNotification", "TreeVaultMediaStartSyncing", "HomePersonPicture"
        };

        /// <summary>
        /// "M" is Male, "F" is Female (any case), anything else Undefined.
        /// </summary>
        public static Sex TranslateSex(string value)
        {
            switch (value?.Trim().ToUpperInvariant())
            {
                case "M":
                    return Sex.Male;
                case "F":
                    return Sex.Female;
                default:
                    return Sex.Undefined;
            }
        }

        /// <summary>
        /// Connection string fragment ("key=value;") naming the culture that text collation uses.
        /// </summary>
        public static string GetCollateSettingsForConnectionString()
        {
            var name = CultureInfo.CurrentCulture.Name;
            return "Collation=" + (name.Length == 0 ? "invariant" : name) + ";";
        }

        public static bool IsSettingShouldBeIgnoredInChangeLog(string name)
        {
            return name != null && _settingsIgnoredInChangeLog.Contains(name);
        }
    }
}
