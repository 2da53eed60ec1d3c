/*
 * Chains file converters and runs them in insertion order on the same file. Source is taken from
 * the first converter and Target from the last, so CanConvert matches the chain as a whole. Only
 * the first converter receives the caller's pre-conversion action, and the rest run with None.
 * Each converter gets this object's SyncFilename, and the final one is flagged as last.
 * ConverterPassword forwards to whichever converter is running or ran most recently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Converters
{
    public class CompoundFileConverter : FileConverter
    {
        /// <summary>
        /// Source, Target and Convert need at least one converter, because with none First and Last
        /// are null.
        /// </summary>
        private readonly LinkedList<FileConverter> _converters;

        /// <summary>
        /// This is null until Convert starts, so ConverterPassword can be read only after a
        /// conversion has begun.
        /// </summary>
        private FileConverter currentConverter{ get; set;}

        public CompoundFileConverter(params FileConverter[] converters)
        {
            _converters = converters !=null?
                new LinkedList<FileConverter>(converters) : new LinkedList<FileConverter>();
        }

        public void AddConverter(FileConverter converter)
        {
            _converters.AddLast(converter);
        }

        public override DB.FileDescriptor Source
        {
            get { return _converters.First.Value.Source; }
        }

        public override DB.FileDescriptor Target
        {
            get { return _converters.Last.Value.Target; }
        }

        public override string ConverterPassword
        {
            get
            {
                return currentConverter.ConverterPassword;
            }
        }

        /// <summary>
        /// Always reports success and leaves the file untouched; each chained converter handles its
        /// own fixing.
        /// </summary>
        protected override bool FixFile(string filename)
        {
                return true;
        }

        public override void Convert(string filename)
        {
            Convert(filename, ActionBeforeConvert.None);
        }

        private static void Convert(string fileName, string syncFileName, FileConverter fc,
            ActionBeforeConvert doBeforeConvert)
        {
            Trace.TraceInformation("Executing converter '{0}'", fc);
            fc.SyncFilename = syncFileName;
            fc.Convert(fileName, doBeforeConvert);
        }

        public override void Convert(string filename, ActionBeforeConvert doBeforeConvert)
        {
            // For example, with converters A and B, A runs with doBeforeConvert, then B runs with
            // None and is marked IsLastConverter. With only A, A is marked last and the loop never
            // runs.
            var converterNode = _converters.First;
            currentConverter = converterNode.Value;
            if (converterNode.Next == null)
            {
                currentConverter.IsLastConverter = true;
            }

            Convert(filename, SyncFilename, currentConverter, doBeforeConvert);
            converterNode = converterNode.Next;
            for (; converterNode != null; converterNode = converterNode.Next)
            {
                currentConverter = converterNode.Value;
                if (converterNode.Next == null)
                {
                    currentConverter.IsLastConverter = true;
                }
                Convert(filename, SyncFilename, currentConverter, ActionBeforeConvert.None);
            }
        }
    }
}
