/*
 * Enumerates FamilySearch match statuses with explicit values 0 to 2, with None as the zero
 * default.
 */
namespace VELBELIO.Data.NextDB.Managers
{
	public enum FamilySearchMatchStatusType
	{
		None = 0,
		Ignored = 1,
		Accepted = 2,
	}

}
