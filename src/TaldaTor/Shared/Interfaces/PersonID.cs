/*
 * Wraps a person's integer ID in its own struct so it cannot be mixed up with other kinds of ID.
 * It converts from an int or from decimal text implicitly, and back to an int only explicitly.
 * Equality, hashing and text all use the single wrapped value.
 */
using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a person: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct PersonID : IEquatable<PersonID>
    {
        /// <summary>
        /// default(PersonID) leaves this at 0, so an unset field is never IsValid.
        /// </summary>
        private readonly int _value;

        public PersonID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator PersonID(int value)
        {
            return new PersonID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator PersonID(string value)
        {
            int result;
            // NumberStyles.Integer allows surrounding white space and a leading sign, so " -7"
            // gives -7, which counts as IsValid. "1,000" and values beyond int range, such as
            // "3000000000", give 0.
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new PersonID(result);
        }

        public static explicit operator int(PersonID id)
        {
            return id._value;
        }

        public static bool operator ==(PersonID a, PersonID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(PersonID a, PersonID b)
        {
            return a._value != b._value;
        }

        public bool Equals(PersonID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is PersonID && Equals((PersonID)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the ID itself, so PersonID 42 hashes to 42 and equal IDs always hash
            // alike.
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
