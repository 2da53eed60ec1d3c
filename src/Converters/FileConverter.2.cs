/*
 * Base for file converters. Each converter declares the Source and Target descriptors it maps
 * between and the password its file uses, and CanConvert matches a requested pair against them.
 * SQLiteSourceFileConverter runs an integrity check or a fix on the file before the conversion
 * itself.
 */
using System;


namespace VELBELIO.Data.NextDB.Converters
{
	public abstract class FileConverter
	{
		public enum ActionBeforeConvert
		{
			None,
			CheckIntegrity,
			FixFile
		}

		public abstract FileDescriptor Source { get; }
		public abstract FileDescriptor Target { get; }
		public abstract String ConverterPassword { get; }
		public abstract void Convert(String filename);

		public String SyncFilename { get; set; }

		public virtual bool CanConvert(FileDescriptor source, FileDescriptor target)
		{
			// Relies on FileDescriptor.Equals, so matching depends on how that type defines
			// equality.
			return source.Equals(Source) && target.Equals(Target);
		}

		public virtual void Convert(String filename, ActionBeforeConvert doBeforeConvert)
		{
			// The pre-convert action is ignored by default.
			Convert(filename);
		}

		protected virtual bool FixFile(String filename)
		{
			return NextDbUtil.FixFile(filename, ConverterPassword);
		}

		#region Passwords
		/// <summary>
		/// Each converter returns one of these through ConverterPassword.
		/// </summary>
		protected String Password1 = NextDbUtil.GetB(1);
		protected String Password2 = NextDbUtil.GetB(2);
		protected String Password3 = NextDbUtil.GetB(3);
		protected String Password4 = NextDbUtil.GetB(4);
		protected String Password5 = NextDbUtil.GetB(5);
		protected String Password6 = NextDbUtil.GetB(6);
		protected String Password7 = NextDbUtil.GetB(7);
		#endregion
	}

	// ReSharper disable once InconsistentNaming
	public abstract class SQLiteSourceFileConverter : FileConverter
	{
		public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
		{
			switch (doBeforeConvert)
			{
				case ActionBeforeConvert.CheckIntegrity:
					// A failed check throws before Convert, so the file is not converted; the
					// FixFile result below is ignored and conversion goes ahead.
					if (!NextDbUtil.CheckIntegrity(filename, ConverterPassword))
					{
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
	}

	public abstract class FileConverterException : ApplicationException
	{
	}

	public class FileConverterIntegrityCheckFailedException : FileConverterException
	{
	}
}
