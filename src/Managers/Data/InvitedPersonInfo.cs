using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Utils;
using TaldaTor.Shared;
using TaldaTor.Shared.Contacts;
using TaldaTor.Shared.Images;
using TaldaTor.Shared.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;

namespace VELBELIO.Data.NextDB.Managers.Data
{
    /// <summary>
    /// Only members marked JsonProperty have fixed JSON names. The rest follow Json.NET's defaults.
    /// </summary>
    public struct InvitedPersonInfo
    {
        /// <summary>
        /// Member name is person name if database person name value is not empty,
        /// otherwise it takes name from associated facts(used for nameless persons).
        /// </summary>
        [JsonProperty("name")]
        public string PersonName { get; set; }

        /// <summary>
        /// The birth date uses TaldaTorDateConverter for its JSON form.
        /// </summary>
        [JsonProperty("date")]
        [JsonConverter(typeof(TaldaTorDateConverter))]
        public Date BirthDate { get; set; }

        [JsonProperty("personID")]
        public long PersonID { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Written as the enum name rather than its number. DefaultValue tells Json.NET's
        /// default-value handling that Pending is the default.
        /// </summary>
        [JsonProperty("status")]
        [DefaultValue(InvitationStatus.Pending)]
        [JsonConverter(typeof(StringEnumConverter))]
        public InvitationStatus Status { get; set; }

        [JsonProperty("hidden")]
        public bool Hidden { get; set; }

        public string AuthorId { get; set; }

        public string GuestId { get; set; }

        public Sex PersonSex { get; set; }

        public string ContactNote { get; set; }

        public long? PreferredEmailContactID { get; set; }

        /// <summary>
        /// Record ID when email will move to trash
        /// </summary>
        public long ContactRecordId { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Provider of Account please see ContactProvider for values
        /// </summary>
        public ContactProvider Provider  { get; set; }

        /// <summary>
        /// Provider ID
        /// </summary>
        public string ProviderID { get; set; }

        /// <summary>
        /// Record ID of ContactDetailRecord when email will move to trash
        /// </summary>
        public long ContactDetailRecordId { get; set; }

        /// <summary>
        /// A reference inside a struct, so every copy of this struct shares the same Image object.
        /// </summary>
        public System.Drawing.Image Thumbnail { get; set; }

        /// <summary>
        /// Indicate in email contact is editable
        /// </summary>
        public bool IsEditableEmail { get; set; }

        /// <summary>
        /// The last modified date for the accepted invitation
        /// </summary>
        public DateTime? AcceptedModifyDate { get; set; }

        public DateTime? DocViewedDate { get; set; }
    }
}
