/*
 * Gives publication IDs their own struct over an int, so they cannot be passed where another kind
 * of ID is expected. Ints and decimal text convert in implicitly, the int comes out only through
 * an explicit cast, and equality, hashing and ToString all read the one wrapped field.
 */
using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a publication: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct PublicationID : IEquatable<PublicationID>
    {
        /// <summary>
        /// Zero is both the default and the no-ID marker, so a freshly declared PublicationID is
        /// not IsValid.
        /// </summary>
        private readonly int _value;

        public PublicationID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator PublicationID(int value)
        {
            return new PublicationID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator PublicationID(string value)
        {
            int result;
            // The result of TryParse is ignored; on failure it leaves result at 0. With
            // NumberStyles.Integer, " 12 " gives 12 and "+5" gives 5, while "12.0" gives 0.
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new PublicationID(result);
        }

        public static explicit operator int(PublicationID id)
        {
            return id._value;
        }

        public static bool operator ==(PublicationID a, PublicationID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(PublicationID a, PublicationID b)
        {
            return a._value != b._value;
        }

        public bool Equals(PublicationID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is PublicationID && Equals((PublicationID)obj);
        }

        public override int GetHashCode()
        {
            // Returning the raw value as the hash keeps it consistent with ==, which also compares
            // only the value.
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
