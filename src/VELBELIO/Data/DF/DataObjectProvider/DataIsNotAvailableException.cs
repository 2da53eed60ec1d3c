using System;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Raised by a provider when its data cannot be read or written.</summary>
    [Serializable]
    public class DataIsNotAvailableException : Exception
    {
        public DataIsNotAvailableException(string message) : base(message)
        {
        }

        public DataIsNotAvailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
