/*
 * Wraps a byte array in its own type that converts back to byte[] implicitly, exposes the array
 * through a settable property, and reports only its length from ToString.
 */
using System;

namespace VELBELIO.Data.NextDB
{
    public class Binary
    {
        private byte[] _value;

        public Binary(byte[] value)
        {
            _value = value;
        }

        public static implicit operator byte[](Binary obj)
        {
            return obj._value;
        }

        public byte[] Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString()
        {
            return Convert.ToString("Binary. Length:" + _value.Length);
        }
    }
}
