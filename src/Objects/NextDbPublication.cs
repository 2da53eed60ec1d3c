/*
 * Wraps one publication row's data object and exposes it through IDbPublication, reading and
 * writing fields by column title or by column index from NextDbPublicationMetaData. The Type, Name
 * and Xml properties turn null into an empty string on the way in and on the way out, and setting
 * Xml also rewrites Size. Size has no setter of its own. The static members build lightweight
 * IPublicationShortInfo values straight from raw data objects and hold the matching column list in
 * a weakly cached array. The shared MetaData instance is what GetMetaData hands back, so every
 * publication reports the same table definition.
 */
using System;
using System.Collections;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Admin;
using DataObjectMetaData = VELBELIO.Data.DF.DataObjects.DataObjectMetaData;
using Columns = VELBELIO.Data.DF.ColumnKeys;
using Shared = TaldaTor.Shared;
using Optr = TaldaTor.Shared.Optr;
using VELBELIO.Data.NextDB.Managers;
using TaldaTor.Common.Interfaces;
using VELBELIO.Data.NextDB.Managers.Data;
using TaldaTor.Common.Events;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Summary description for Publication
	/// </summary>
	public sealed class NextDbPublication : NextDbModifyCreateSyncRecord, IDbPublication, System.IComparable
    {
        #region Public Constants

        public const string ColumnTitleCategory = "Category";
        public const string ColumnTitlePubType = "Type";
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleAttributes = "Attributes";
        public const string ColumnTitleContext = "Context";
        public const string ColumnTitleSize = "Size";
        public const string ColumnTitleXml = "Xml";
        #endregion // Public Constants

        #region Public Instance Constructors
        /// <summary>
        /// The manager is stored as given and exposed through DbDataManager; no check is made here
        /// for null.
        /// </summary>
        public NextDbPublication(VELBELIO.Data.DF.DataObjects.IDataObject dataObj, IDbPublicationManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }
        protected override IDbRecordMetaData GetMetaData()
        {
            return MetaData;
        }
        #endregion // Public Instance Constructors

        #region Private Instance Fields

        /// <summary>
        /// Typed as the publication manager, although DbDataManager exposes it only as the base
        /// IDbDataManager.
        /// </summary>
        IDbPublicationManager _manager;

        #endregion // Private Instance Fields

        #region IDbPublicatoin memeber

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        // Category
        int IDbPublication.Category
        {
            get
            {
                return GetInt32Data(ColumnTitleCategory);
            }
            set
            {
                DataObject.Fields[ColumnTitleCategory] = value;
            }
        }

        // PubType
        string IDbPublication.Type
        {
            get
            {
                // A null field reads as an empty string, and the setter below never stores null,
                // so callers of Type never see null.
                return (string)DataObject.Fields[ColumnTitlePubType] ?? String.Empty;
            }
            set
            {
                DataObject.Fields[ColumnTitlePubType] = value ?? String.Empty;
            }
        }

        // Name
        string IDbPublication.Name
        {
            get
            {
                return (string)DataObject.Fields[ColumnTitleName] ?? String.Empty;
            }
            set
            {
                DataObject.Fields[ColumnTitleName] = value ?? String.Empty;
            }
        }

        // Attributes
        int IDbPublication.Attributes
        {
            get
            {
                return GetInt32Data(ColumnTitleAttributes);
            }
            set
            {
                DataObject.Fields[ColumnTitleAttributes] = value;
            }
        }

        // Context
        int IDbPublication.Context
        {
            get
            {
                return GetInt32Data(ColumnTitleContext);
            }
            set
            {
                DataObject.Fields[ColumnTitleContext] = value;
            }
        }

        // Size
        int IDbPublication.Size
        {
            get
            {
                return GetInt32Data(ColumnTitleSize);
            }
        }

        // Xml
        string IDbPublication.Xml
        {
            get
            {
                // Xml is read by column index (7) rather than by title, unlike the neighbouring
                // properties.
                return GetData<String>(NextDbPublicationMetaData.ColumnXml) ?? String.Empty;
            }
            set
            {
                // A null value is stored as an empty string, and Size is then written as 0 to
                // match.
                SetData(NextDbPublicationMetaData.ColumnXml, value ?? String.Empty);
                // Size is kept equal to the character count of the new value, not a byte count.
                // For example, "<a/>" stores Size 4 and null stores Size 0.
                SetData(NextDbPublicationMetaData.ColumnSize, value == null ? 0 : value.Length);
            }
        }
        /// <summary>
        /// CreateDate passes straight through to the base record's value.
        /// </summary>
        DateTime IDbPublication.CreateDate
        {
            get { return CreateDate; }
        }

        DateTime IDbPublication.ModifyDate
        {
            // The interface calls it ModifyDate, but the value comes from the base UpdateDate.
            get { return UpdateDate; }
        }
        #endregion IDbPublicatoin memeber


        #region  Private members

        /// <summary>
        /// Builds the short info straight from a raw data object, without wrapping it in a
        /// NextDbPublication. A null object gives null. The fields read here are the ones named in
        /// PublicationShortInfoColumnsArray, apart from ID, which comes from dataObj.ID. The
        /// integer fields are unboxed with direct casts, so each one must hold a boxed int.
        /// </summary>
        internal static TaldaTor.Shared.Interfaces.IPublicationShortInfo CreatePublicationShortInfo(VELBELIO.Data.DF.DataObjects.IDataObject dataObj)
        {
            if (dataObj == null)
            {
                return null;
            }

            return new PublicationInfoShort()
                {
                    ID = (TaldaTor.Shared.Interfaces.PublicationID) dataObj.ID,
                    Size = (int) dataObj.Fields[ColumnTitleSize],
                    Type = dataObj.Fields[ColumnTitlePubType].ToString(),
                    Name = dataObj.Fields[ColumnTitleName].ToString(),
                    Attributes = (TaldaTor.Shared.Interfaces.PublicationAttributes) dataObj.Fields[ColumnTitleAttributes],
                    Category = (TaldaTor.Shared.Interfaces.PublicationCategory) dataObj.Fields[ColumnTitleCategory],
                    Context = (int) dataObj.Fields[ColumnTitleContext]
                };
        }

        internal static string[] PublicationShortInfoColumnsArray
        {
            get
            {
                string[] res;
                // The array is rebuilt whenever it has never been made or the garbage collector
                // has reclaimed it. Concurrent first calls may each build one, and the last one
                // stored is kept; the contents are the same either way.
                if (_publicationShortInfoColumnsArray == null || !_publicationShortInfoColumnsArray.TryGetTarget(out res))
                {
                    res = new string[] { ColumnTitleID, ColumnTitleCategory, ColumnTitlePubType, ColumnTitleName, ColumnTitleAttributes, ColumnTitleContext, ColumnTitleSize };
                    _publicationShortInfoColumnsArray = new WeakReference<string[]>(res);
                }

                // Callers share this array instance, so writing to it would affect others until it
                // is collected. PublicationShortInfoColumns gives out a copy instead.
                return res;
            }
        }

        internal static IList<string> PublicationShortInfoColumns
        {
            get
            {
                // A new list is made on each call, so callers may add or remove entries without
                // touching the cached array.
                return new List<string>(PublicationShortInfoColumnsArray);
            }
        }
        private static WeakReference<string[]> _publicationShortInfoColumnsArray;

        #endregion  Private members
        #region IComparable member

        /// <summary>
        /// Orders publications by their ToString text, using string.CompareTo, which compares with
        /// the current culture. Null, or any object that is not an IDbPublication, raises
        /// ArgumentException.
        /// </summary>
        int System.IComparable.CompareTo(object obj)
        {
            IDbPublication s = obj as IDbPublication;
            if (s != null)
            {
                return this.ToString().CompareTo(s.ToString());
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
                throw new ArgumentException(sb.ToString());
            }
        }

        #endregion IComparable member

        /// <summary>
        /// One instance is shared by all publications and returned from GetMetaData.
        /// </summary>
        public static NextDbPublicationMetaData MetaData = new NextDbPublicationMetaData();

    }
}
