/*
 * FileDescriptor is an immutable version, revision and platform triple with value equality,
 * ordering and a "v.r.p" text form. Equals and == compare all three parts, and < and > compare
 * version first, then revision, then platform. TryParse reads the ToString form back, so 5.2.0
 * survives a round trip through text.
 */
using System;

namespace VELBELIO.Data.NextDB
{
    #region Class FileDescriptor

    public class FileDescriptor
    {
        /// <summary>
        /// The tuple supplies component-wise equality for Equals.
        /// </summary>
        private readonly Tuple<int, int, int> _val;

        public FileDescriptor(int fileVersion, int fileRevision, int platform)
        {
            _val = new Tuple<int, int, int>(fileVersion, fileRevision, platform);
        }

        public FileDescriptor(int fileVersion, int fileRevision) : this(fileVersion, fileRevision, 0)
        {
        }

        public int FileVersion
        {
            get { return _val.Item1; }
        }

        public int FileRevision
        {
            get { return _val.Item2; }
        }

        public int Platform
        {
            get { return _val.Item3; }
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", _val.Item1, _val.Item2, _val.Item3);
        }

        public static bool TryParse(string s, out FileDescriptor descriptor)
        {
            descriptor = null;
            if (string.IsNullOrEmpty(s))
                return false;
            string[] versions = s.Split('.');
            if (versions.Length != 3)
                return false;
            int majorVersion;
            if (!int.TryParse(versions[0], out majorVersion))
                return false;
            int minorVersion;
            if (!int.TryParse(versions[1], out minorVersion))
                return false;
            int platform;
            if (!int.TryParse(versions[2], out platform))
                return false;
            // The parsed platform is kept, so "5.2.3" gives a descriptor equal to
            // 5.2.3.
            descriptor = new FileDescriptor(majorVersion, minorVersion, platform);
            return true;
        }

        public override bool Equals(object obj)
        {
            return (obj is FileDescriptor) && _val.Equals(((FileDescriptor)obj)._val);
        }

        public override int GetHashCode()
        {
            // Equal descriptors always get equal hashes; 1.2.3 and 3.2.1 also share 0, which
            // hashing allows.
            return _val.Item1 ^ _val.Item2 ^ _val.Item3;
        }

        #region Operators

        /// <summary>
        /// Both operands must be non-null, as their properties are read directly. For example,
        /// 2.0.0 &lt; 1.9.9 is false, since the version 2 is not below 1 and the later parts are
        /// not reached.
        /// </summary>
        public static bool operator <(FileDescriptor x, FileDescriptor y)
        {
            if (x.FileVersion < y.FileVersion)
                return true;
            if (x.FileVersion == y.FileVersion)
            {
                if (x.FileRevision < y.FileRevision)
                    return true;
                if ((x.FileRevision == y.FileRevision) && (x.Platform < y.Platform))
                    return true;
            }
            return false;
        }

        public static bool operator >(FileDescriptor x, FileDescriptor y)
        {
            if (x.FileVersion > y.FileVersion)
                return true;
            if (x.FileVersion == y.FileVersion)
            {
                if (x.FileRevision > y.FileRevision)
                    return true;
                if ((x.FileRevision == y.FileRevision) && (x.Platform > y.Platform))
                    return true;
            }
            return false;
        }

        public static bool operator ==(FileDescriptor x, FileDescriptor y)
        {
            // Two nulls are equal, and a null never equals a non-null.
            if (ReferenceEquals(x, null))
                return ReferenceEquals(y, null);
            return x.Equals(y);
        }

        public static bool operator !=(FileDescriptor x, FileDescriptor y)
        {
            return !(x == y);
        }

        #endregion

    }

    #endregion
}
