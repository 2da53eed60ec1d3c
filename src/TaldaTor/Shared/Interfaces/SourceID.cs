using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a source or citation: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct SourceID : IEquatable<SourceID>
    {
        private readonly int _value;

        public SourceID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator SourceID(int value)
        {
            return new SourceID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator SourceID(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new SourceID(result);
        }

        public static explicit operator int(SourceID id)
        {
            return id._value;
        }

        public static bool operator ==(SourceID a, SourceID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(SourceID a, SourceID b)
        {
            return a._value != b._value;
        }

        public bool Equals(SourceID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is SourceID && Equals((SourceID)obj);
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
