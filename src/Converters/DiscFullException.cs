/*
 * A FileConverterException subtype that carries no message or data of its own.
 */
namespace VELBELIO.Data.NextDB.Converters
{
    public class DiscFullException : FileConverterException
    {
        public DiscFullException()
            : base()
        { }
    }
}
