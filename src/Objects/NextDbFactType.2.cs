/*
 * Presents one stored fact-type row as an IDbFactType, reading and writing each field in the
 * underlying DataObject by its column name. Every string field except SentenceFormat reads a null
 * column as an empty string. A write stores an empty string in place of null. Each setter except
 * CreateDate first compares the new value with the stored one and returns without writing when
 * they match. The manager given to the constructor is returned as DbDataManager, and the shared
 * static MetaData is returned by GetMetaData.
 */
#region

using System;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Shared;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Query;

#endregion

namespace VELBELIO.Data.NextDB.Objects
{
    #region NextDbFactType

    public sealed class NextDbFactType : NextDbRecord, IDbFactType
    {
        /// <summary>
        /// Keys into DataObject for every property of this class, so each must equal a column name
        /// of the stored row.
        /// </summary>
        public const string ColumnTitleName = "Name",
                            ColumnTitleShortName = "ShortName",
                            ColumnTitleAbbreviation = "Abbreviation",
                            ColumnTitleFactCategory = "FactCategory",
                            ColumnTitleFactClass = "FactClass",
                            ColumnTitleTag = "Tag",
                            ColumnTitleSentenceFormat = "SentenceFormat",
                            ColumnTitleCreateDate = "CreateDate",
                            ColumnTitleUpdateDate = "UpdateDate";

        /// <summary>
        /// One instance is shared by every NextDbFactType and returned from GetMetaData.
        /// </summary>
        public static NextDbFactTypeMetaData MetaData =
            new NextDbFactTypeMetaData();

        private VELBELIO.Data.NextDB.Managers.IDbFactTypeManager _manager;

        public NextDbFactType(IDataObject dataObj,
                              VELBELIO.Data.NextDB.Managers.IDbFactTypeManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override VELBELIO.Data.NextDB.Managers.IDbDataManager DbDataManager
        {
            get
            {
                return _manager;
            }
        }

        public override DateTime CreateDate
        {
            get
            {
                // Unboxing cast: the column must hold a DateTime, or reading fails.
                return (DateTime)DataObject[ColumnTitleCreateDate];
            }
            set
            {
                DataObject[ColumnTitleCreateDate] = value;
            }
        }

        public override DateTime UpdateDate
        {
            get
            {
                return (DateTime)DataObject[ColumnTitleUpdateDate];
            }
            set
            {
                // The type test keeps the comparison from unboxing a null or non-DateTime column;
                // in that case the value is always written.
                if (DataObject[ColumnTitleUpdateDate] is DateTime && (DateTime)DataObject[ColumnTitleUpdateDate] == value)
                {
                    return;
                }

                DataObject[ColumnTitleUpdateDate] = value;
            }
        }

        string IDbFactType.Name
        {
            get
            {
                // A null column reads as an empty string, so this getter never returns null.
                return (string)DataObject[ColumnTitleName] ?? string.Empty;
            }
            set
            {
                // The stored value is compared after null becomes empty, so the results are
                // uneven. A null column set to "" matches, returns early and stays null. A null
                // column set to null does not match, because "" differs from null, so "" is
                // written. A column holding "x" set to null writes "".
                if (((string)DataObject[ColumnTitleName] ?? string.Empty) == value)
                {
                    return;
                }

                DataObject[ColumnTitleName] = value ?? string.Empty;
            }
        }

        string IDbFactType.ShortName
        {
            get
            {
                return (string)DataObject[ColumnTitleShortName] ?? string.Empty;
            }
            set
            {
                if (((string)DataObject[ColumnTitleShortName] ?? string.Empty) == value)
                {
                    return;
                }

                DataObject[ColumnTitleShortName] = value ?? string.Empty;
            }
        }

        string IDbFactType.Abbreviation
        {
            get
            {
                return (string)DataObject[ColumnTitleAbbreviation] ?? string.Empty;
            }
            set
            {
                if (((string)DataObject[ColumnTitleAbbreviation] ?? string.Empty) == value)
                {
                    return;
                }

                DataObject[ColumnTitleAbbreviation] = value ?? string.Empty;
            }
        }

        int IDbFactType.FactClass
        {
            get
            {
                // The comparison uses the GetInt32Data reading, so assigning the value already
                // read back skips the write.
                return GetInt32Data(ColumnTitleFactClass);
            }
            set
            {
                if (GetInt32Data(ColumnTitleFactClass) == value)
                {
                    return;
                }

                DataObject[ColumnTitleFactClass] = value;
            }
        }

        string IDbFactType.Tag
        {
            get
            {
                return (string)DataObject[ColumnTitleTag] ?? string.Empty;
            }
            set
            {
                if (((string)DataObject[ColumnTitleTag] ?? string.Empty) == value)
                {
                    return;
                }

                DataObject[ColumnTitleTag] = value ?? string.Empty;
            }
        }

        string IDbFactType.SentenceFormat
        {
            get
            {
                // SentenceFormat, unlike the other strings, is read and stored as is, so null can
                // be stored and returned.
                return (string)DataObject[ColumnTitleSentenceFormat];
            }
            set
            {
                if ((string)DataObject[ColumnTitleSentenceFormat] == value)
                {
                    return;
                }

                DataObject[ColumnTitleSentenceFormat] = value;
            }
        }

        /// <summary>
        /// Orders by the ToString text of both objects. A null argument or one that is not an
        /// IDbFactType makes the `as` cast yield null, which raises ArgumentException naming this
        /// class.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            var factType = obj as IDbFactType;
            if (factType != null)
            {
                return ToString().CompareTo(factType.ToString());
            }
            var sb = new StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }
    }

    #endregion
}
