/*
 * Chains several converters over one file. The first member's Source and the last member's Target
 * describe the whole chain. Convert runs each member in list order on the same filename and
 * SyncFilename.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace VELBELIO.Data.NextDB.Converters
{
	public class CompoundFileConverter : FileConverter
	{
		private readonly LinkedList<FileConverter> _converters;

		/// <summary>
		/// Set during Convert and left on the last member afterwards; it is null before the first
		/// Convert, so reading ConverterPassword at that point throws.
		/// </summary>
		private FileConverter currentConverter { get; set; }

		public CompoundFileConverter(params FileConverter[] converters)
		{
			_converters = converters != null ? new LinkedList<FileConverter>(converters) : new LinkedList<FileConverter>();
		}

		public void AddConverter(FileConverter converter)
		{
			_converters.AddLast(converter);
		}

		public override FileDescriptor Source
		{
			get
			{
				return _converters.First.Value.Source;
			}
		}

		public override FileDescriptor Target
		{
			get
			{
				return _converters.Last.Value.Target;
			}
		}

		public override string ConverterPassword
		{
			get
			{
				return currentConverter.ConverterPassword;
			}
		}

		/// <summary>
		/// Returns true without changing the file; any fixing goes through the action passed to the
		/// first member.
		/// </summary>
		protected override bool FixFile(string filename)
		{
			return true;
		}

		public override void Convert(string filename)
		{
			Convert(filename, ActionBeforeConvert.None);
		}

		private static void Convert(string fileName, string syncFileName, FileConverter fc, ActionBeforeConvert doBeforeConvert)
		{
			Trace.TraceInformation("Executing converter '{0}'", fc);
			fc.SyncFilename = syncFileName;
			fc.Convert(fileName, doBeforeConvert);
		}

		public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
		{
			var converter = _converters.First;
			currentConverter = converter.Value;
			// Only the first member gets doBeforeConvert and the later ones get None, so the check
			// or fix happens once, before any conversion step.
			Convert(filename, SyncFilename, currentConverter, doBeforeConvert);

			for (converter = converter.Next; converter != null; converter = converter.Next)
			{
				currentConverter = converter.Value;
				Convert(filename, SyncFilename, currentConverter, ActionBeforeConvert.None);
			}
		}
	}
}
