/*
 * A SQLite-source converter whose source and target are both FileDescriptor(0, 0) and whose
 * Convert does nothing. Through the base class, the file is only opened or rekeyed with Password7
 * and given any check or fix requested before conversion.
 */
using System;
using DB = VELBELIO.Data.DB;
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
        public override DB.FileDescriptor Source
        {
            get
            {
			    return new DB.FileDescriptor(0, 0);
            }
        }
        public override DB.FileDescriptor Target
        {
            get
            {
			    return new DB.FileDescriptor(0, 0);
            }
        }
        public override void Convert(string filename)
        {}
    }
}
