/*
 * Value type holding a fact, citation and person ID triple, with value equality over all three
 * fields.
 */
namespace VELBELIO.Data.NextDB.Managers.Data
{
	public struct FindFactAndCitationsForPersonSearchResult
	{
		public int FactID { get; set; }
		public int CitataionID { get; set; }
		public int PersonID { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			// The type check is exact, so only a boxed instance of this struct can compare equal.
			if (obj.GetType() != typeof(FindFactAndCitationsForPersonSearchResult)) return false;

			return Equals((FindFactAndCitationsForPersonSearchResult)obj);
		}

		public bool Equals(FindFactAndCitationsForPersonSearchResult rItem)
		{
			return(FactID == rItem.FactID &&
			       CitataionID == rItem.CitataionID &&
			       PersonID == rItem.PersonID);
		}

		public override int GetHashCode()
		{
			// Sum of the three IDs, wrapping on overflow in the default unchecked context. For
			// example, (1,2,3) and (3,2,1) both give 6, and Equals then tells them apart.
			return (FactID.GetHashCode() +
			        CitataionID.GetHashCode() +
			        PersonID.GetHashCode());
		}

		public static bool operator ==(FindFactAndCitationsForPersonSearchResult lValue, FindFactAndCitationsForPersonSearchResult rValue)
		{
			return (lValue.FactID == rValue.FactID &&
			        lValue.CitataionID == rValue.CitataionID &&
			        lValue.PersonID == rValue.PersonID);
		}

		public static bool operator !=(FindFactAndCitationsForPersonSearchResult lValue, FindFactAndCitationsForPersonSearchResult rValue)
		{
			// The negation of == written out field by field.
			return (lValue.FactID != rValue.FactID ||
			        lValue.CitataionID != rValue.CitataionID ||
			        (lValue.PersonID != rValue.PersonID));
		}
	}
}
