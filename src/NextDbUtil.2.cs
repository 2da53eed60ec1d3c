using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// Contains NextDB DataObjects objects instances as well as TableID constants and generic util functions
    /// for working with NextDB data objects
    /// </summary>
    public static class NextDbUtil
    {
        /// <summary>
        /// These single instances are shared by every caller and are also the entries placed in
        /// DataObjects below.
        /// </summary>
        public static readonly NextDbChildRelationshipMetaData ChildRelationship = new NextDbChildRelationshipMetaData();
        public static readonly NextDbFactMetaData Fact = new NextDbFactMetaData();
        public static readonly NextDbFactTypeMetaData FactType = new NextDbFactTypeMetaData();
        public static readonly NextDbNoteMetaData Note = new NextDbNoteMetaData();
        public static readonly NextDbPersonMetaData Person = new NextDbPersonMetaData();
        public static readonly NextDbPlaceMetaData Place = new NextDbPlaceMetaData();
        public static readonly NextDbRelationshipMetaData Relationship = new NextDbRelationshipMetaData();
        public static readonly NextDbSettingMetaData Setting = new NextDbSettingMetaData();
        public static readonly NextDbTaskMetaData Task = new NextDbTaskMetaData();
        public static readonly NextDbMasterSourceMetaData MasterSource = new NextDbMasterSourceMetaData();
        public static readonly NextDbRepositoryMetaData Repository = new NextDbRepositoryMetaData();
        public static readonly NextDbMediaFileMetaData MediaFile = new NextDbMediaFileMetaData();
        public static readonly NextDbMediaLinkMetaData MediaLink = new NextDbMediaLinkMetaData();
        public static readonly NextDbSourceMetaData Source = new NextDbSourceMetaData();
        public static readonly NextDbSourceLinkMetaData SourceLink = new NextDbSourceLinkMetaData();
        public static readonly NextDbPersonGroupMetaData PersonGroup = new NextDbPersonGroupMetaData();
        public static readonly NextDbHistoryListMetaData HistoryList = new NextDbHistoryListMetaData();
        public static readonly NextDbPublicationMetaData Publication = new NextDbPublicationMetaData();
        internal static readonly NextDbDeletedMetaData Deleted = new NextDbDeletedMetaData();
        internal static readonly NextDbWebLinkMetaData WebLink = new NextDbWebLinkMetaData();
        public static readonly NextDbTagMetaData Tag = new NextDbTagMetaData();
        public static readonly NextDbTagLinkMetaData TagLink = new NextDbTagLinkMetaData();
        public static readonly NextDbPersonExternalMetaData PersonExternal = new NextDbPersonExternalMetaData();

        /// <summary>
        /// Each position must equal the TableID value of its entry; for example, DataObjects[5] is
        /// Person and TableID.Person is 5. A null marks an id with no metadata. Inserting or
        /// removing an entry would shift every later id and break GetTableName and GetTableID.
        /// </summary>
        public static readonly IDbDataObjectMetaData[] DataObjects =
        {
            null,
            ChildRelationship,
            Fact,
            FactType,
            Note,
            Person,
            Place,
            Relationship,
            Setting,
            Task,
            MasterSource,
            null,
            Repository,
            MediaFile,
            MediaLink,
            null,
            Source,
            SourceLink,
            null, // 18 is a database Table ID
            null, // 19 is a database Table ID
            null, // 20 is a database Table ID
            Publication,
            HistoryList,
            Deleted,
            null,
            WebLink,
            Tag,
            TagLink,
            null, // 28 PersonGroup, was removed in v4
            null, // 29 PersonGroupLinks, was removed in v4
            null, // 30 is a database Table ID
            PersonExternal
        };

        /// <summary>
        /// The values skipped here (11, 15, 18 to 20, 24, 28 to 30) match the null slots in
        /// DataObjects. Last equals 31, which is DataObjects.Length - 1.
        /// </summary>
        public enum TableID
        {
            ChildRelationship = 1,
            Fact = 2,
            FactType = 3,
            Note = 4,
            Person = 5,
            Place = 6,
            Relationship = 7,
            Setting = 8,
            Task = 9,
            MasterSource = 10,
            Repository = 12,
            MediaFile = 13,
            MediaLink = 14,
            Source = 16,
            SourceLink = 17,

            Publication = 21,
            HistoryList = 22,
            Deleted = 23,
            WebLink = 25,
            Tag = 26,
            TagLink = 27,
            PersonExternal = 31,
            Last = PersonExternal
        }

        #region HELPER METHODS

        /// <summary>
        /// helper to facilitate in saving xml to NextDB
        /// </summary>
        public static void AppendAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            // Each null argument throws NullReferenceException, with the parameter name as the
            // message.
            if (doc == null)
            {
                throw new NullReferenceException("doc");
            }

            if (node == null)
            {
                throw new NullReferenceException("node");
            }

            if (name == null)
            {
                throw new NullReferenceException("name");
            }

            if (value == null)
            {
                throw new NullReferenceException("value");
            }

            XmlAttribute newAttribute = doc.CreateAttribute(name);
            newAttribute.Value = value;
            node.Attributes.Append(newAttribute);
        }

        /// <summary>
        /// returns the column values of a record from xml read from nextdb
        /// </summary>
        public static object[] GetObjectArray(DbTable table, XmlNode node)
        {
            if (table == null)
            {
                throw new NullReferenceException();
            }

            if (node == null)
            {
                throw new NullReferenceException();
            }

            // The result has one slot per column, in the table's column order.
            object[] data = new object[table.Columns.Length];

            for (int count = 0; count < table.Columns.Length; count++)
            {
                // Attributes are looked up by lowercased column name, the same form
                // GetNodeFromObjectArray writes. A missing attribute makes the indexer return
                // null, and reading .Value then throws NullReferenceException.
                string columnName = table.Columns[count].Name.ToLower(CultureInfo);

                string val = node.Attributes[columnName].Value;

                switch (table.Columns[count].Type)
                {
                    case ColumnType.IntegerType:
                        data[count] = val;
                        break;

                    case ColumnType.BitType:
                        // Only the exact text "True" gives true, and any other text, including
                        // "true", gives false; bool.ToString writes "True", so values saved by
                        // GetNodeFromObjectArray round-trip.
                        data[count] = val.Equals("True") ? true : false;
                        break;

                    case ColumnType.DateTimeType:
                        // This parses with the current thread culture, the same culture whose
                        // ToString wrote the value on save.
                        data[count] = Convert.ToDateTime(val);
                        break;

                    case ColumnType.MemoType:
                        data[count] = val;
                        if (data[count] == null) data[count] = "";
                        break;

                    case ColumnType.CounterType:
                        // Counter columns are parsed to int, and non-numeric text throws
                        // FormatException.
                        data[count] = Convert.ToInt32(val);
                        break;

                    case ColumnType.StringType:
                        data[count] = val;
                        if (data[count] == null) data[count] = "";
                        break;

                    case ColumnType.BinaryType:
                        // Binary columns are not restored from XML and always come back as null,
                        // whatever text was saved.
                        data[count] = null;
                        break;

                    // Any column type not listed stops the whole read with
                    // NotImplementedException.
                    default: throw new NotImplementedException("Unknown Column Type Parameter");
                }
            }
            return data;
        }

        /// <summary>
        /// saves an IDBDataObject as xml to a XMLNode
        /// </summary>
        public static XmlNode GetNodeFromObjectArray(XmlDocument doc, DbTable table, object[] data)
        {
            if (table == null)
            {
                throw new NullReferenceException("table");
            }

            if (doc == null)
            {
                throw new NullReferenceException("doc");
            }

            if (data == null)
            {
                throw new NullReferenceException("data");
            }

            // The element is named after the lowercased table name and gets one attribute per
            // column.
            XmlNode node = doc.CreateElement(table.TableName.ToLower(CultureInfo));

            // data must have at least as many entries as the table has columns. A null entry is
            // written as an empty attribute rather than being left out, so a later GetObjectArray
            // still finds every attribute.
            for (int count = 0; count < table.Columns.Length; count++)
            {
                string nodeValue = "";
                if (data[count] != null)
                {
                    nodeValue = data[count].ToString();
                }
                AppendAttribute(doc, node, table.Columns[count].Name.ToLower(CultureInfo), nodeValue);
            }

            return node;
        }

        #endregion

        #region Static web compatibility methods

        public static CultureInfo CultureInfo
        {
            // The culture of the calling thread is used, so lowercasing and date parsing follow
            // whichever thread does the work.
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        #region Misc

        public static string GetTableName(int id)
        {
            // id must be between 0 and DataObjects.Length-1, or this throws
            // IndexOutOfRangeException; ids in the gaps return null.
            if (DataObjects[id] != null)
            {
                return DataObjects[id].Table.TableName;
            }
            return null;
        }

        public static int GetTableID(string tableName)
        {
            int tableId = -1;

            // The match is exact and case-sensitive, and the first matching index wins; -1 means
            // no table has that name.
            for (int groupCount = 0; groupCount < DataObjects.Length; groupCount++)
            {
                if (DataObjects[groupCount] != null && DataObjects[groupCount].Table.TableName.Equals(tableName))
                {
                    tableId = groupCount;
                    break;
                }
            }
            return tableId;
        }

        // Encoded as days since 2000-01-01 shifted by 12 bits, plus minutes of the day in the lower 12 bits
        static DateTime start = new DateTime(2000, 1, 1);

        /// <summary>
        /// Example: 2000-01-02 01:30 gives days 1 and minutes 90, so the result is (1 &lt;&lt; 12)
        /// + 90 = 4186. Seconds are dropped. Minutes of the day reach at most 1439, which fits in
        /// 12 bits, and days up to 524287 stay clear of the sign bit.
        /// </summary>
        public static int EncodeDateTime(DateTime dateTime)
        {
            TimeSpan diff = new TimeSpan(dateTime.Ticks - start.Ticks);
            int days = diff.Days;
            int minutes = (dateTime.Hour * 60 + dateTime.Minute); // 12 bits
            return (days << 12) + minutes;
        }

        public static DateTime DecodeDateTime(int encodedDateTime)
        {
            // This reverses the encoding: 4186 masked and shifted gives days 1, the low 12 bits
            // give 90 minutes, and the split into 1 hour 30 minutes restores 2000-01-02 01:30.
            int days = (int) ((encodedDateTime & 0xfffff000L) >> 12);
            int minutes = (encodedDateTime & 0x00000fff);
            TimeSpan deltaTime = new TimeSpan(days, minutes / 60, minutes - ((minutes / 60) * 60), 0);
            return start + deltaTime;
        }

        #endregion

        #region Escape & Unescape
        private static bool NeedsEscape(string str)
        {
            // Characters up to 0xFF are never escaped; only ones above that force the escaping
            // pass.
            char nonEscapeMax = Convert.ToChar(0xff);
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] > nonEscapeMax)
                {
                    return true;
                }
            }
            return false;
        }

        public static string Escape(string str)
        {
            // When nothing needs escaping, the same string instance is returned without copying.
            if (!NeedsEscape(str))
            {
                return str;
            }

            StringBuilder sb = new StringBuilder(str.Length);
            for (int i = 0; i <str.Length; i++)
            {
                int iChar = Convert.ToInt32(str[i]);
                if (iChar > 0xff)
                {
                    sb.Append(@"\u");
                    string s = iChar.ToString("x" + "0000");
                    while (s.Length < 4)
                    {
                        s = "0" + s;
                    }
                    sb.Append(s);
                }
                else
                {
                    sb.Append(str[i]);
                }
            }
            return sb.ToString();
        }

        public static string Unescape(string str)
        {
            if (string.IsNullOrEmpty(str) || str.IndexOf(@"\u") == -1)
            {
                return str;
            }
            else
            {
                // Only a backslash-u followed by exactly four hex digits is replaced, so shorter
                // sequences stay as written.
                return Regex.Replace(str, @"\\u([0-9a-fA-F]{4})", new MatchEvaluator(UnicodeRestore));
            }
        }

        private static string UnicodeRestore(Match m)
        {
            try
            {
                // The captured text is four hex digits, which always parse and fit in a char; the
                // catch returns the match text unchanged.
                return ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString();
            }
            catch
            {
                return m.Value;
            }
        }
        #endregion

        public static string GetB(int nkey)
        {
            // Results are cached per index in sKey, so nkey must be 0 to 7. An empty result is not
            // cached and is recomputed on each call.
            if (string.IsNullOrEmpty(sKey[nkey]))
            {
                sKey[nkey] = NextDbUtilHelper.GetE(nkey);
            }
            return sKey[nkey];
        }

        private static string[] sKey = new string[8];

        private static void GetMethodInstance(string assmblyPath, string typeName, string methodName, out Type type,
            out MethodInfo methodInfo, out object typeInstance)
        {
            // The assembly is loaded, and a new instance made with the parameterless constructor,
            // on every call. A type or method that cannot be found leaves null and throws when it
            // is used.
            var fixerAssembly = Assembly.LoadFrom(assmblyPath);
            type = fixerAssembly.GetType(typeName);
            methodInfo = type.GetMethod(methodName);
            typeInstance = Activator.CreateInstance(type);
        }

        /// <summary>
        /// Path.GetDirectoryName strips the last segment, so without an entry assembly the fallback
        /// directory is the current directory itself, not "Out". A subfolder chosen by process
        /// bitness then holds the utility assembly.
        /// </summary>
        private static readonly string sGetfAssemblyPath = System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(
                (Assembly.GetEntryAssembly() != null ?
                    Assembly.GetEntryAssembly().Location :
                    System.IO.Path.Combine(Environment.CurrentDirectory, "Out"))),
            Environment.Is64BitProcess ? "x64" : "x86",
            "VELBELIO.Data.DB.Util.dll");

        public static bool FixFile(string filePath, string filePassword)
        {
            Type type;
            MethodInfo methodInfo;
            object typeInstance;
            // Unlike CheckIntegrity, a load failure here is not caught and reaches the caller.
            GetMethodInstance(sGetfAssemblyPath, "VELBELIO.Data.DB.Util.DbFixer", "FixFile", out type, out methodInfo, out typeInstance);

            object[] args = new object[] {filePath, filePassword};

            // If the invoked method returns anything other than a bool, the result is false.
            bool? b = methodInfo.Invoke(typeInstance, args) as bool?;
            return b != null && b.Value;
        }

        public static bool CheckIntegrity(string filePath, string filePassword)
        {
            Type type;
            MethodInfo methodInfo;
            object typeInstance;
            try
            {
                // Any failure to load the assembly or find the method is treated as an intact
                // file.
                GetMethodInstance(sGetfAssemblyPath, "VELBELIO.Data.DB.Util.DbFixer", "CheckIntegrity", out type, out methodInfo, out typeInstance);
            }
            catch
            {
                // the utility assembly is not mandatory, if it cannot be loaded we assume file is not corrupted
                return true;
            }

            object[] args = new object[] { filePath, filePassword };

            // Exceptions thrown by the invoked check itself are not caught here.
            bool? b = methodInfo.Invoke(typeInstance, args) as bool?;
            return b != null && b.Value;
        }

        public static string GetF(int nkey)
        {
            Type type = Assembly.LoadFrom(sGetfAssemblyPath).GetType("VELBELIO.Data.DB.Util.Fantom");
            // The result is null if the method returns anything other than a string.
            return type.GetMethod("GetFantomByID").Invoke(Activator.CreateInstance(type), new object[] { nkey }) as string;
        }

        public static string GetCollateSettingsForConnectionString()
        {
            return VELBELIO.Shared.Utils.GetCollateSettingsForConnectionString();
        }

        public static string PrepareDataSourceFilePath(string filePath)
        {
            return VELBELIO.Shared.FileUtils.PrepareDataSourceFilePath(filePath);
        }

        #region p
        /// <summary>
        /// Slot 0 is null, so GetP(0) yields an empty string without decrypting.
        /// </summary>
        private static string[] enc = new string[]
        {
            null,//0
            "ENCRYPTED_SECRET_PLACEHOLDER_1", //1
            "ENCRYPTED_SECRET_PLACEHOLDER_2", //2
            "ENCRYPTED_SECRET_PLACEHOLDER_3", //3
            "ENCRYPTED_SECRET_PLACEHOLDER_4", //4
            "ENCRYPTED_SECRET_PLACEHOLDER_5", //5
            "ENCRYPTED_SECRET_PLACEHOLDER_6",//6
        };

        private static string[] p = new string[6];

        public static string GetP(int nkey)
        {
            // Each decrypted value, including the empty result for a null entry, is cached, so
            // decryption runs at most once per index. nkey must be within both arrays, that is 0
            // to 5.
            return p[nkey] ?? (p[nkey] = GetP2(enc[nkey]));
        }

        private static readonly byte[] key = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
        private static readonly byte[] iv = System.Text.Encoding.ASCII.GetBytes("IV_PLCHD");
        internal static string GetP2(string enc)
        {
            if (enc == null)
                return string.Empty;
            // TripleDES requires an 8-byte IV and a 16 or 24 byte key, and it uses the default CBC
            // mode with PKCS7 padding. Input that is not Base64 throws FormatException, and input
            // that does not decrypt cleanly throws CryptographicException.
            var tripleDES = new System.Security.Cryptography.TripleDESCryptoServiceProvider() { Key = key, IV = iv };
            var cryptoTransform = tripleDES.CreateDecryptor();
            var bytes = Convert.FromBase64String(enc);
            var buffer = cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
            var unencrypted = System.Text.Encoding.UTF8.GetString(buffer);
            // Clear releases the algorithm's resources once the text is decoded as UTF-8.
            tripleDES.Clear();
            return unencrypted;
        }
        #endregion

        #endregion
    }
}
