using System;
using System.Globalization;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Typed ID of a media file: wraps the record's int ID; 0 means no ID.</summary>
    [Serializable]
    public struct MediaID : IEquatable<MediaID>
    {
        private readonly int _value;

        public MediaID(int value)
        {
            _value = value;
        }

        /// <summary>True for a non-zero ID.</summary>
        public bool IsValid
        {
            get { return _value != 0; }
        }

        public static implicit operator MediaID(int value)
        {
            return new MediaID(value);
        }

        /// <summary>Parses the decimal text of an ID; null, empty or non-numeric text gives 0.</summary>
        public static implicit operator MediaID(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return new MediaID(result);
        }

        public static explicit operator int(MediaID id)
        {
            return id._value;
        }

        public static bool operator ==(MediaID a, MediaID b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(MediaID a, MediaID b)
        {
            return a._value != b._value;
        }

        public bool Equals(MediaID other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is MediaID && Equals((MediaID)obj);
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
