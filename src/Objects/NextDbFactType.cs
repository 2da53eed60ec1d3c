/*
 * Presents a generic data object as a fact-type record by reading and writing its
 * DataObject.Fields entries by column title through the IDbFactType interface. Most string setters
 * first compare against the current value, reading a null field as empty, and return without
 * writing when nothing changed; otherwise they store null as an empty string. The single static
 * MetaData supplies the table layout through GetMetaData. The manager passed to the constructor is
 * what DbDataManager returns. Records are ordered by comparing their ToString text.
 */
using System;
using System.Text;

using VELBELIO.Data.DB;
using VELBELIO.Data.DB.Enumerations;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.DF.DataObjects;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbFactType : NextDbUpdateCreateSyncRecord, IDbFactType
    {
        /// <summary>
        /// One metadata instance is shared by every fact-type record, and GetMetaData hands it to
        /// the base class.
        /// </summary>
        public static NextDbFactTypeMetaData MetaData = new NextDbFactTypeMetaData();

        #region Members

        /// <summary>
        /// These titles are the keys into DataObject.Fields, so each must match a column name
        /// declared in NextDbFactTypeMetaData's table, such as "Tag" for ColumnTag.
        /// </summary>
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleShortName = "ShortName";
        public const string ColumnTitleAbbreviation = "Abbreviation";
        public const string ColumnTitleFactCategory = "FactCategory";
        public const string ColumnTitleFactClass = "FactClass";
        public const string ColumnTitleTag = "Tag";
        public const string ColumnTitleSentenceFormat = "SentenceFormat";

        private IDbFactTypeManager _manager;

        public NextDbFactType(IDataObject dataObj, IDbFactTypeManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }
        
        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }

        public override IDbDataManager DbDataManager
        {
            get { return this._manager; }
        }

        #endregion

        #region IDbFactType Members

        string IDbFactType.Name
        {
            // A null field is returned as an empty string, so callers never see null for Name.
            get { return (string)DataObject.Fields[ColumnTitleName] ?? string.Empty; }
            set
            {
                // Comparing with the null-as-empty reading avoids needless writes: if the field is
                // null and the value is "", they compare equal and the field stays null.
                if (((string)DataObject.Fields[ColumnTitleName] ?? string.Empty) == value) return;
                DataObject.Fields[ColumnTitleName] = value ?? string.Empty;
            }
        }

        string IDbFactType.ShortName
        {
            get { return (string)DataObject.Fields[ColumnTitleShortName] ?? string.Empty; }
            set
            {
                if (((string)DataObject.Fields[ColumnTitleShortName] ?? string.Empty) == value) return;
                DataObject.Fields[ColumnTitleShortName] = value ?? string.Empty;
            }
        }

        string IDbFactType.Abbreviation
        {
            get { return (string)DataObject.Fields[ColumnTitleAbbreviation] ?? string.Empty; }
            set
            {
                if (((string)DataObject.Fields[ColumnTitleAbbreviation] ?? string.Empty) == value) return;
                DataObject.Fields[ColumnTitleAbbreviation] = value ?? string.Empty;
            }
        }

        int IDbFactType.FactClass
        {
            get { return GetInt32Data(ColumnTitleFactClass); }
            set
            {
                // Compares through GetInt32Data and writes only when the integer actually differs.
                if (GetInt32Data(ColumnTitleFactClass) == value) return;
                DataObject.Fields[ColumnTitleFactClass] = value;
            }
        }

        string IDbFactType.Tag
        {
            get { return (string)DataObject.Fields[ColumnTitleTag] ?? string.Empty; }
            set
            {
                if (((string)DataObject.Fields[ColumnTitleTag] ?? string.Empty) == value) return;
                DataObject.Fields[ColumnTitleTag] = value ?? string.Empty;
            }
        }

        string IDbFactType.SentenceFormat
        {
            // Unlike the other strings, SentenceFormat has no empty-string fallback: the getter
            // can return null and the setter stores null exactly as given.
            get { return (string)DataObject.Fields[ColumnTitleSentenceFormat]; }
            set
            {
                if ((string)DataObject.Fields[ColumnTitleSentenceFormat] == value) return;
                DataObject.Fields[ColumnTitleSentenceFormat] = value;
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Ordering uses each record's ToString text; any argument that is not an IDbFactType,
        /// including null, throws an ArgumentException naming this type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbFactType fact = obj as IDbFactType;
            if (fact != null) return this.ToString().CompareTo(fact.ToString());

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(builder.ToString());
        }
#endregion
    }
}
