/*
 * Types relationship IDs as a struct around one int, so they cannot be confused with person or
 * media IDs. Conversion in from an int or from decimal text is implicit, conversion out to an int
 * is explicit, and every comparison, the hash and the text form depend only on that int.
 */
using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a relationship: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct RelationshipID : IEquatable<RelationshipID>
    {
        /// <summary>
        /// Because this is 0 in default(RelationshipID), an unassigned ID compares equal to new
        /// RelationshipID(0) and is not IsValid.
        /// </summary>
        private readonly int _value;

        public RelationshipID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator RelationshipID(int value)
        {
            return new RelationshipID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator RelationshipID(string value)
        {
            int result;
            // Invariant culture keeps parsing independent of the user's locale. Leading or
            // trailing spaces and a sign are accepted, so "-3" gives a valid negative ID, while
            // "0x1F" gives 0.
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new RelationshipID(result);
        }

        public static explicit operator int(RelationshipID id)
        {
            return id._value;
        }

        public static bool operator ==(RelationshipID a, RelationshipID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(RelationshipID a, RelationshipID b)
        {
            return a._value != b._value;
        }

        public bool Equals(RelationshipID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            // A boxed value of any other type, including a boxed int, gives false, even when the
            // numbers match.
            return obj is RelationshipID && Equals((RelationshipID)obj);
        }

        public override int GetHashCode()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
