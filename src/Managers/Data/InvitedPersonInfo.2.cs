/*
 * JSON shape of one invited person, with short lower-case property names. The date goes through
 * the TaldaTor date converter, and the status is written as its enum name, with NotInvited
 * declared as its default value.
 */
using VELBELIO.Data.NextDB.Utils;

namespace VELBELIO.Data.NextDB.Managers.Data
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using TaldaTor.Shared;
	using System.ComponentModel;

	public struct InvitedPersonInfo
	{
		[JsonProperty("name")]
		public string PersonName { get; set; }

		[JsonProperty("date"), JsonConverter(typeof(TaldaTorDateConverter))]
		public Date BirthDate { get; set; }

		[JsonProperty("personID")]
		public long PersonID { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("status"), DefaultValue(InvitationStatus.NotInvited), JsonConverter(typeof(StringEnumConverter))]
		public InvitationStatus Status { get; set; }

		[JsonProperty("hidden")]
		public bool Hidden { get; set; }
	}
}
