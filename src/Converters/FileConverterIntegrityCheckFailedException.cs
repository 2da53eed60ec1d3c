/*
 * Thrown by SQLiteSourceFileConverter when the integrity check requested before conversion fails.
 */
namespace VELBELIO.Data.NextDB.Converters
{
    public class FileConverterIntegrityCheckFailedException : FileConverterException
    {
        public FileConverterIntegrityCheckFailedException()
            : base()
        { }
    }
}
