using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared;
using System;

namespace VELBELIO.Data.NextDB.Converters
{
    /// <summary>
    /// Base for converters whose input is an encrypted SQLite file. The file is made to open with
    /// ConverterPassword before anything else runs.
    /// </summary>
    public abstract class SQLiteSourceFileConverter : FileConverter
    {
        public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
        {
            // Must come before the integrity check or fix, since both open the file with
            // ConverterPassword.
            TryOpenAndRekeyIfRequired(filename);
            switch (doBeforeConvert)
            {
                case ActionBeforeConvert.CheckIntegrity:
                    //for psdb files we need to before they can be converted to sqlitedb are they ok?
                    if (!NextDbUtil.CheckIntegrity(filename, ConverterPassword))
                    {
                        // A failed check stops the conversion before Convert runs.
                        throw new FileConverterIntegrityCheckFailedException();
                    }
                    break;
                case ActionBeforeConvert.FixFile:
                    FixFile(filename); 
                    break;
                case ActionBeforeConvert.None:
                    break;
            }
            Convert(filename);
        }

        private void TryOpenAndRekeyIfRequired(string filename)
        {
            try
            {
                if (filename.TryCreateAndOpenConnection(ConverterPassword))
                {
                    return;
                }

                // If the file does not open with the converter password, these passwords are tried
                // in this order and the file is rekeyed to ConverterPassword.
                string[] passwords =
                    {Password4, Password6, Password7, Password3, Password5};
                // Any failure here is swallowed, and the chosen pre-convert action and Convert
                // still run.
                SQLiteHelpers.TryOpenSqlConnectionAndRekey(filename, passwords, ConverterPassword);
            }
            catch (Exception)
            {
                //if error thrown then the file is not compatible to use with new sqllite3 - so do 
                //the integrity fix
            }
        }

    }

}
