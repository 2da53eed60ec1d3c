using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a fact: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct FactID : IEquatable<FactID>
    {
        private readonly int _value;

        public FactID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator FactID(int value)
        {
            return new FactID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator FactID(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new FactID(result);
        }

        public static explicit operator int(FactID id)
        {
            return id._value;
        }

        public static bool operator ==(FactID a, FactID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(FactID a, FactID b)
        {
            return a._value != b._value;
        }

        public bool Equals(FactID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is FactID && Equals((FactID)obj);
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
