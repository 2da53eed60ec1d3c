/*
 * Base type for converting a database file from one FileDescriptor to another. Subclasses supply
 * Source, Target, the password the file is opened with, and the conversion itself. Here the
 * two-argument Convert ignores its pre-conversion action and calls the one-argument form. FixFile
 * tries a repair with the converter password and, if that fails, tries again with the source file
 * version. Subclasses share the numbered password fields.
 */
using System;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Converters
{
    public abstract class FileConverter
    {
        #region Nested Types

        public enum ActionBeforeConvert
        {
            /// <summary>
            /// Do Nothing, rely on FileConverter.Convert
            /// </summary>
            None,
            /// <summary>
            /// Execute Integrity check on original file
            /// </summary>
            CheckIntegrity,
            /// <summary>
            /// Fix the original file
            /// </summary>
            FixFile
        
        }

        #endregion

        protected string Password1 = NextDbUtil.GetB(1);
        protected string Password2 = NextDbUtil.GetB(2);
        protected string Password3 = NextDbUtil.GetB(3);
        protected string Password4 = NextDbUtil.GetB(4);
        protected string Password5 = NextDbUtil.GetB(5);
        protected string Password6 = NextDbUtil.GetB(6);
        protected string Password7 = NextDbUtil.GetB(7);


        public abstract DB.FileDescriptor Source { get; }
        public abstract DB.FileDescriptor Target { get; }

        public abstract string ConverterPassword { get;  }
        /// <summary>
        /// CompoundFileConverter sets this to true on the final converter of a chain, and nothing
        /// shown resets it.
        /// </summary>
        public bool IsLastConverter { get; set; }
        
        public string SyncFilename { get; set; }


        public abstract void Convert(string filename);

        public virtual bool CanConvert(DB.FileDescriptor source, DB.FileDescriptor target)
        {
            // Both descriptors must match by FileDescriptor.Equals for the converter to apply.
            return source.Equals(Source) && target.Equals(Target);
        }

        public virtual void Convert(string filename, ActionBeforeConvert doBeforeConvert)
        {
            Convert(filename);
        }

        protected virtual bool FixFile(string filename)
        {
            var result = NextDbUtil.FixFile(filename, ConverterPassword);
            if (!result)
            {
                result = NextDbUtil.FixFile(filename, ConverterPassword, Source.FileVersion);
            }
            return result;
        }


    }
}
