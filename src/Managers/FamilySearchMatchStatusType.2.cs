/*
 * Three match states; None is zero and therefore the default.
 */
namespace VELBELIO.Data.NextDB.Managers
{
	public enum FamilySearchMatchStatusType
	{
		None,
		Ignored,
		Accepted
	}
}
