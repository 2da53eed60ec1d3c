// A binary type represents a byte array
using System;

namespace VELBELIO.Data.NextDB
{
  public class Binary
  {
    private byte[] _value;

    public Binary( byte[] value ) { _value = value; }

    /// <summary>
    /// Returns the wrapped array itself, not a copy, so changes through either reference are
    /// shared.
    /// </summary>
    public static implicit operator byte[] ( Binary obj ) { return obj._value; }

    public byte[] Value
    {
      set { _value = value; }
      get { return _value; }
    }

    public override string ToString()
    {
      // Reports only the array length, never its contents.
      return Convert.ToString( "Binary. Length:" + _value.Length.ToString() );
    }
  }
}
