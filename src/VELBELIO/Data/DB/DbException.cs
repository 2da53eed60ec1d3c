using System;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Error raised by the legacy record layer.
    /// </summary>
    public class DbException : Exception
    {
        public DbException()
        {
        }

        public DbException(string message)
            : base(message)
        {
        }
    }
}
