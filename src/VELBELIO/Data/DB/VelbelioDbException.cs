/*
 * Exception raised by the database layer; its three constructors pass the message and inner
 * exception straight to Exception.
 */
using System;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Error raised by the database layer.
    /// </summary>
    public class VelbelioDbException : Exception
    {
        public VelbelioDbException()
        {
        }

        public VelbelioDbException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the cause as InnerException.
        /// </summary>
        public VelbelioDbException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
