using System;

namespace VELBELIO.Data.NextDB.Converters
{
    /// <summary>
    /// Exception thrown when the conversion of version 7(sqllite3) to
    /// version 8(AES) fails due to not being able to rekey the database(the mw version file)
    /// </summary>
    public abstract class FileConverterException : ApplicationException
    {
        /// <summary>
        /// Base for conversion failures. Subclasses carry no message or data beyond their type.
        /// </summary>
        protected FileConverterException()
            : base()
        { }
    }
}
