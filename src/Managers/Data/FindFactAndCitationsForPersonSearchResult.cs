/*
 * A value type naming one fact, citation and person combination, with equality defined over all
 * three IDs. The typed Equals, the object Equals and both operators compare the same three fields,
 * and the hash code is built from them too, so equal values always hash alike.
 */
namespace VELBELIO.Data.NextDB.Managers.Data
{
    /// <summary>
    /// Used in DbFactCitationLinkManager.FindFactAndCitations method
    /// </summary>
    public struct FindFactAndCitationsForPersonSearchResult
    {
        /// <summary>
        /// EventFactId - could be -1 if not present, but citation is present 
        /// </summary>
        public int FactID { get; set; }

        public int CitataionID { get; set; }

        public int PersonID { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Because the type check is exact, a boxed value of any other type is unequal even
            // when its IDs match.
            if (obj.GetType() != typeof(FindFactAndCitationsForPersonSearchResult))
                return false;
            return Equals((FindFactAndCitationsForPersonSearchResult)obj);
        }

        public bool Equals(FindFactAndCitationsForPersonSearchResult rItem)
        {
            return FactID == rItem.FactID && CitataionID == rItem.CitataionID && PersonID == rItem.PersonID;
        }

        public override int GetHashCode()
        {
            // Because Int32 hashes to its own value, this is the sum of the IDs. For example,
            // (1,2,3) and (3,2,1) both give 6 and share a hash while still being unequal.
            return FactID.GetHashCode() + CitataionID.GetHashCode() + PersonID.GetHashCode();
        }

        /// <summary>
        /// Overloaded==operator
        /// </summary>
        public static bool operator ==(FindFactAndCitationsForPersonSearchResult lValue, FindFactAndCitationsForPersonSearchResult rValue)
        {
            return lValue.FactID == rValue.FactID && lValue.CitataionID == rValue.CitataionID && lValue.PersonID == rValue.PersonID;
        }

        /// <summary>
        /// Overloaded!=operator
        /// </summary>
        public static bool operator !=(FindFactAndCitationsForPersonSearchResult lValue, FindFactAndCitationsForPersonSearchResult rValue)
        {
            return lValue.FactID != rValue.FactID || lValue.CitataionID != rValue.CitataionID || lValue.PersonID != rValue.PersonID;
        }
    }
}
