/*
 * Gives repository IDs a distinct struct over one int, so they cannot be mixed with other record
 * IDs. It accepts an int or decimal text implicitly and gives up its int only through an explicit
 * cast. Equality, the hash and the invariant-culture text all depend only on the wrapped value.
 */
using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a repository: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct RepositoryID : IEquatable<RepositoryID>
    {
        /// <summary>
        /// 0 is both the struct's default and its no-ID value, so a new or unset RepositoryID is
        /// not IsValid.
        /// </summary>
        private readonly int _value;

        public RepositoryID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator RepositoryID(int value)
        {
            return new RepositoryID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator RepositoryID(string value)
        {
            int result;
            // Text such as " 15" parses to 15, while "15a", "1e3" or a number above int.MaxValue
            // leaves result at 0, because the return value of TryParse is not checked.
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new RepositoryID(result);
        }

        public static explicit operator int(RepositoryID id)
        {
            return id._value;
        }

        public static bool operator ==(RepositoryID a, RepositoryID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(RepositoryID a, RepositoryID b)
        {
            return a._value != b._value;
        }

        public bool Equals(RepositoryID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is RepositoryID && Equals((RepositoryID)obj);
        }

        public override int GetHashCode()
        {
            return _value;
        }

        public override string ToString()
        {
            // Invariant culture formats negatives with a plain "-", so "-4" parses back through
            // the string conversion to the same ID.
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
