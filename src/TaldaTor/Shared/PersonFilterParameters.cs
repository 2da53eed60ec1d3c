using System;

namespace TaldaTor.Shared
{
    /// <summary>
    /// Settings of the simple person filter. Equal parameters give equal results, which lets the
    /// database reuse the sets it built for the previous call.
    /// </summary>
    public class PersonFilterParameters : IEquatable<PersonFilterParameters>
    {
        public PersonFilterParameters()
        {
            FactType = -1;
        }

        public PersonFilterParameters(PersonFilterParameters other)
        {
            FactType = other.FactType;
            IsUnionFact = other.IsUnionFact;
            FilterPart = other.FilterPart;
            FilterExpression = other.FilterExpression;
            FilterMatch = other.FilterMatch;
            FilterDepth = other.FilterDepth;
            MatchDateOrValue = other.MatchDateOrValue;
            MatchString = other.MatchString;
        }

        /// <summary>Fact type ID to look at; negative for any type.</summary>
        public int FactType { get; set; }

        /// <summary>True when FactType is a relationship (union) fact type.</summary>
        public bool IsUnionFact { get; set; }

        public FilterPart FilterPart { get; set; }

        public FilterCriteria FilterExpression { get; set; }

        public FilterMatch FilterMatch { get; set; }

        public FilterDepth FilterDepth { get; set; }

        /// <summary>Packed date (SDN &lt;&lt; 9 | flags) or number to compare with.</summary>
        public int MatchDateOrValue { get; set; }

        public string MatchString { get; set; }

        public bool Equals(PersonFilterParameters other)
        {
            return other != null
                && FactType == other.FactType
                && IsUnionFact == other.IsUnionFact
                && FilterPart == other.FilterPart
                && FilterExpression == other.FilterExpression
                && FilterMatch == other.FilterMatch
                && FilterDepth == other.FilterDepth
                && MatchDateOrValue == other.MatchDateOrValue
                && string.Equals(MatchString, other.MatchString, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PersonFilterParameters);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = FactType;
                hash = hash * 31 + (IsUnionFact ? 1 : 0);
                hash = hash * 31 + (int)FilterPart;
                hash = hash * 31 + FilterExpression.GetHashCode();
                hash = hash * 31 + (int)FilterMatch;
                hash = hash * 31 + (int)FilterDepth;
                hash = hash * 31 + MatchDateOrValue;
                hash = hash * 31 + (MatchString == null ? 0 : MatchString.GetHashCode());
                return hash;
            }
        }
    }
}
