/*
 * SQLite-source converter whose Source and Target descriptors are built from the same values, and
 * whose password is the inherited Password7 string.
 */
namespace VELBELIO.Data.NextDB.Converters
{
	public class CompactConverter : SQLiteSourceFileConverter
	{
		public override string ConverterPassword
		{
			get
			{
				return Password7;
			}
		}

		public override FileDescriptor Source
		{
			get
			{
				return new FileDescriptor(0, 0);
			}
		}

		public override FileDescriptor Target
		{
			get
			{
				return new FileDescriptor(0, 0);
			}
		}

		public override void Convert(string filename)
		{
		}
	}
}
