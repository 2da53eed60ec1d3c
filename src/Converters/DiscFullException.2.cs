/*
 * FileConverterException subtype carrying no data beyond its type.
 */
namespace VELBELIO.Data.NextDB.Converters
{
	public class DiscFullException : FileConverterException
	{
		public DiscFullException()
		{ }
	}
}
