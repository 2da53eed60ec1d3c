/*
 * Wraps a publication row as an IDbPublication whose values live in the underlying IDataObject.
 * Most values are accessed by column title; the Xml body and its size use column indexes from
 * NextDbPublicationMetaData. The string properties swap null for an empty string on both read and
 * write, and setting Xml also rewrites Size. The static PublicationInfoColumnsArray names the
 * columns to load, and CreatePublicationInfo turns a data object holding them into an
 * IPublicationInfo that leaves out the Xml.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbPublication : NextDbRecord, IDbPublication
    {
        /// <summary>
        /// These are the column titles used with the DataObject indexer; ColumnTitleUpdateDate
        /// points UpdateDate at the ModifyDate column.
        /// </summary>
        public const string ColumnTitleCategory = "Category";
        public const string ColumnTitlePubType = "Type";
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleAttributes = "Attributes";
        public const string ColumnTitleContext = "Context";
        public const string ColumnTitleSize = "Size";
        public const string ColumnTitleXml = "Xml";
        public const string ColumnTitleCreateDate = "CreateDate";
        public const string ColumnTitleUpdateDate = "ModifyDate";

        public static NextDbPublicationMetaData MetaData = new NextDbPublicationMetaData();

        #region Constructors

        public NextDbPublication(IDataObject dataObj, IDbPublicationManager manager) : base(dataObj) => _manager = manager;

        private IDbPublicationManager _manager;

        /// <summary>
        /// The cached column array is held weakly, so it can be collected when no caller holds it
        /// and is rebuilt on the next read.
        /// </summary>
        private static WeakReference<string[]> _publicationInfoColumnsArray = null;

        #endregion
        #region IDbObject Implementation
        protected override IDbRecordMetaData GetMetaData() {
            return MetaData;
        }

        /// <summary>
        /// Instance of the IDbPublicationManager that spawned this instance of
        /// Publication.
        /// </summary>
        public override IDbDataManager DbDataManager => _manager;

        #endregion

        #region IDbEvent Implementation

        /// <summary>
        /// Record create date.
        /// </summary>
        public override DateTime CreateDate
        {
            get { return (DateTime)DataObject[ColumnTitleCreateDate]; }
            set { DataObject[ColumnTitleCreateDate] = value; }
        }

        /// <summary>
        /// Record modify/update date.
        /// </summary>
        public override DateTime UpdateDate
        {
            get { return (DateTime)DataObject[ColumnTitleUpdateDate]; }
            set { DataObject[ColumnTitleUpdateDate] = value; }
        }

        #endregion

        #region IDbPublication Implementation

        int IDbPublication.Category { get { return GetInt32Data(ColumnTitleCategory); } set { DataObject[ColumnTitleCategory] = value; } }

        /// <summary>
        /// A null stored value reads back as an empty string, and assigning null stores an empty
        /// string, so Type and Name never return null.
        /// </summary>
        string IDbPublication.Type { get { return (string)DataObject[ColumnTitlePubType] ?? string.Empty; } set { DataObject[ColumnTitlePubType] = value ?? string.Empty; } }

        string IDbPublication.Name { get { return (string)DataObject[ColumnTitleName] ?? string.Empty; } set { DataObject[ColumnTitleName] = value ?? string.Empty; } }

        int IDbPublication.Attributes { get { return GetInt32Data(ColumnTitleAttributes); } set { DataObject[ColumnTitleAttributes] = value; } }

        int IDbPublication.Context { get { return GetInt32Data(ColumnTitleContext); } set { DataObject[ColumnTitleContext] = value; } }

        /// <summary>
        /// Size is read-only here; within this class only the Xml setter writes it.
        /// </summary>
        int IDbPublication.Size {
            get { return GetInt32Data(ColumnTitleSize); }
        }

        string IDbPublication.Xml
        {
            get { return GetData<string>(NextDbPublicationMetaData.ColumnXml) ?? string.Empty; }
            // Writes the body and then its length, so Size follows the stored Xml. A null value
            // stores an empty string and a Size of 0; for example, "<doc/>" stores Size 6.
            set
            {
                SetData(NextDbPublicationMetaData.ColumnXml, value ?? string.Empty);
                SetData(NextDbPublicationMetaData.ColumnSize, value == null ? 0 : value.Length);
            }
        }

        DateTime IDbPublication.CreateDate => CreateDate;

        DateTime IDbPublication.ModifyDate => UpdateDate;

        #endregion
        #region Info Col Stuff
        /// <summary>
        /// Returns null for a null data object. Otherwise it takes the ID from dataObj.ID and reads
        /// each info column by title, casting the values to the enum, int, string and DateTime
        /// types of PublicationInfo; the Xml column is not read.
        /// </summary>
        internal static IPublicationInfo CreatePublicationInfo(IDataObject dataObj)
        {
            if(dataObj == null)
                return null;

            IPublicationInfo pub = new PublicationInfo {
                ID = (PublicationID)dataObj.ID,
                Size = (int)dataObj[ColumnTitleSize],
                Type = dataObj[ColumnTitlePubType].ToString(),
                Name = dataObj[ColumnTitleName].ToString(),
                Attributes = (PublicationAttributes)dataObj[ColumnTitleAttributes],
                Category = (PublicationCategory)dataObj[ColumnTitleCategory],
                Context = (int)dataObj[ColumnTitleContext],
                CreateDate = (DateTime)dataObj[ColumnTitleCreateDate],
                ModifyDate = (DateTime)dataObj[ColumnTitleUpdateDate],
            };

            return pub;
        }

        internal static string[] PublicationInfoColumnsArray
        {
            get
            {
                string[] rVal;

                // Rebuilds the array when there is no weak reference yet or its target has been
                // collected, then stores a fresh weak reference. Otherwise the cached array itself
                // is returned, so all callers share it.
                if(_publicationInfoColumnsArray == null || !_publicationInfoColumnsArray.TryGetTarget(out rVal))
                {
                    rVal = new string[] {
                        ColumnTitleID,
                        ColumnTitleCategory,
                        ColumnTitlePubType,
                        ColumnTitleName,
                        ColumnTitleAttributes,
                        ColumnTitleContext,
                        ColumnTitleSize,
                        ColumnTitleCreateDate,
                        ColumnTitleUpdateDate
                    };
                    _publicationInfoColumnsArray = new WeakReference<string[]>(rVal);
                }
                return rVal;
            }
        }

        internal static IList<string> PublicationInfoColumns
        {
            // Each read returns a new list copied from the shared array, so callers can change the
            // list without touching the cache.
            get { return new List<string>(PublicationInfoColumnsArray); }
        }
        #endregion
        #region IComparable Members

        /// <summary>
        /// Orders publications by their ToString text. Any argument that is not an IDbPublication,
        /// including null, raises an ArgumentException naming this object's type.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            IDbPublication other = obj as IDbPublication;
            if(other != null)
                return ToString().CompareTo(other.ToString());

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }

        #endregion
    }
}
