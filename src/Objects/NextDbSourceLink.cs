/*
 * Wraps one citation-link row and exposes it both as IDbSourceLink and as the IDbLinkObject that
 * points at a linked data object. Four nullable flags, Source, Clarity, Information and Evidence,
 * share the single CalcFlags integer, two bits each. Pack and Unpack move a flag between its bit
 * pair and the low two bits. Associated-fact lookups and the linked-object getter are answered by
 * the manager. Setting the linked object writes the link columns and saves at once, while the
 * other setters only change fields.
 */
using System;
using System.Text;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Admin;
using DataObjectMetaData = VELBELIO.Data.DF.DataObjects.DataObjectMetaData;
using Columns = VELBELIO.Data.DF.ColumnKeys;
using Logger = VELBELIO.Shared.Diagnostics.Logging.ClassLogger;
using Shared = TaldaTor.Shared;
using Optr = TaldaTor.Shared.Optr;
using VELBELIO.Data.NextDB.Managers;
using System.Collections.Concurrent;
using TaldaTor.Shared.DateModel;
using TaldaTor.Common.Interfaces;
using TaldaTor.Shared.Interfaces.Person;
using VELBELIO.Services.Contracts;
using VELBELIO.Data.NextDB.Managers.Data;
using VELBELIO.Data.NextDB.DfConv;
using VELBELIO.Data.NextDB.Managers.DbRequest;
using Ancestry.Facts.Date;
using Ancestry.Facts.PersonModel;
using VELBELIO.Data.NextDB.Managers.ImportAdapter;

namespace VELBELIO.Data.NextDB.Objects
{
	/// <summary>
	/// Summary description for DbSourceLink.
	/// </summary>
	public sealed class NextDbSourceLink : NextDbUpdateCreateSyncRecord, IDbSourceLink, System.IComparable
	{
		#region Public Constants

		public const string ColumnTitleLinkID = "LinkID";
		public const string ColumnTitleLinkTableID = "LinkTableID";
		public const string ColumnTitleSourceID = "SourceID";
		public const string ColumnTitleIsSource = "IsSource";
		public const string ColumnTitleStars = "Stars";
		public const string ColumnTitleCalcFlags = "CalcFlags";
		public const string ColumnTitleCalculated = "Calculated";
		public const string ColumnTitleJustification = "Justification";
        public const string ColumnTitleExternalID = "ExternalID";
        public const string ColumnTitleUID = "UID";

        /// <summary>
        /// Each mask covers two adjacent bits: Source bits 0-1, Clarity 2-3, Information 4-5,
        /// Evidence 6-7. Pack and Unpack only stop shifting for masks of this shape, 3 moved left
        /// by an even number of bits.
        /// </summary>
        public static readonly int SourceMask = 0x000003;
		public static readonly int ClarityMask = 0x00000C;
		public static readonly int InformationMask = 0x000030;
		public static readonly int EvidenceMask = 0x0000C0;
		#endregion // Public Constants

		#region Public Instance Constructors
		/// <summary>
		/// The manager is kept for DbDataManager, the fact lookups and the linked-object getter.
		/// </summary>
		public NextDbSourceLink(VELBELIO.Data.DF.DataObjects.IDataObject dataObj, IDbCitationLinkManager manager)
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

		IDbCitationLinkManager _manager;

		#endregion // Private Instance Fields

		#region IDbSrouceLink member

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        // SourceID
        int IDbSourceLink.SourceID
        {
            get { return GetInt32Data(ColumnTitleSourceID); }
            set { DataObject.Fields[ColumnTitleSourceID] = value; }
        }

        string IDbSourceLink.ExternalID
        {

            get
            {
                // A null field reads as an empty string, and the setter never stores null.
                return (string)DataObject.Fields[ColumnTitleExternalID] ?? String.Empty;
            }
            set
            {
                DataObject.Fields[ColumnTitleExternalID] = value ?? String.Empty;
            }
        }

        // IsSource
        bool IDbSourceLink.IsSource
        {
            // Unboxed directly, so the field must hold a boxed bool.
            get { return (bool)DataObject.Fields[ColumnTitleIsSource]; }
            set { DataObject.Fields[ColumnTitleIsSource] = value; }
        }

        // Stars
        int IDbSourceLink.Stars
        {
            get { return GetInt32Data(ColumnTitleStars); }
            set { DataObject.Fields[ColumnTitleStars] = value; }
        }

        /// <summary>
        /// Isolates the flag's bit pair and then shifts both value and mask right two bits at a
        /// time until the mask is 3. Code 0 means null, 1 means false, and 2 or 3 mean true.
        /// Example: Clarity (0x0C) with CalcFlags 0x08 gives 0x08, one shift gives 2, so the result
        /// is true.
        /// </summary>
        private bool? Unpack(int mask)
        {
            int source = GetInt32Data(ColumnTitleCalcFlags) & mask;
            for (; mask != 0x000003; mask >>= 2, source >>= 2) ;
            switch (source)
            {
                case 1:
                    return false;
                case 0:
                    return null;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Encodes null as 0, false as 1 and true as 2. It clears the flag's bits and writes that
        /// back, then shifts the code left the same number of times the mask is shifted right, and
        /// ORs it in. Example: Evidence (0xC0) set to true shifts 2 three times to 0x80. The other
        /// flags' bits are kept.
        /// </summary>
        private void Pack(int mask, bool? value)
        {
            int source = value.HasValue ? value == false ? 1 : 2 : 0;
            DataObject.Fields[ColumnTitleCalcFlags] = GetInt32Data(ColumnTitleCalcFlags) & ~mask;
            for (; mask != 0x000003; mask >>= 2, source <<= 2) ;
            // CalcFlags is read again here, so the bits cleared two lines up are the base for the
            // OR.
            DataObject.Fields[ColumnTitleCalcFlags] = GetInt32Data(ColumnTitleCalcFlags) | source;
        }

        // SourceData
        bool? IDbSourceLink.Source
        {
            get { return Unpack(SourceMask); }
            set { Pack(SourceMask, value); }
        }

        bool? IDbSourceLink.Clarity
        {
            get { return Unpack(ClarityMask); }
            set { Pack(ClarityMask, value); }
        }

        bool? IDbSourceLink.Information
        {
            get { return Unpack(InformationMask); }
            set { Pack(InformationMask, value); }
        }

        bool? IDbSourceLink.Evidence
        {
            get { return Unpack(EvidenceMask); }
            set { Pack(EvidenceMask, value); }
        }

        // Calculated
        bool IDbSourceLink.Calculated
        {
            // Unboxed directly, like IsSource, so the field must hold a boxed bool.
            get { return (bool)DataObject.Fields[ColumnTitleCalculated]; }
            set { DataObject.Fields[ColumnTitleCalculated] = value; }
        }

        // Justification
        string IDbSourceLink.Justification
        {
            get
            {
                // Justification is read and written by column index 8 rather than by
                // ColumnTitleJustification. Null is stored and returned as an empty string.
                return GetData<String>(8) ?? String.Empty;
            }
            set
            {
                SetData(8, value ?? String.Empty);
            }
        }

        IDbFact IDbSourceLink.AssociatedFact
        {
            // The manager resolves the fact from this link; nothing is cached on the record.
            get { return _manager.GetAssociatedFact(this);}
        }

        int IDbSourceLink.AssociatedFactID
        {
            get { return _manager.GetAssociatedFactID(this);}
        }
        #endregion
		#region IComparable member

		/// <summary>
		/// Orders links by their ToString text, using string.CompareTo. Null, or any object that is
		/// not an IDbSourceLink, raises ArgumentException.
		/// </summary>
		int System.IComparable.CompareTo(object obj)
		{
			IDbSourceLink s = obj as IDbSourceLink;
			if( s != null )
			{
				return ToString().CompareTo(s.ToString());
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
				throw new ArgumentException(sb.ToString());
			}
		}

		#endregion IComparable member

        #region IDbLinkObject Members

        int IDbLinkObject.LinkId
        {
            get
            {
                return GetInt32Data(ColumnTitleLinkID);
            }
            set
            {
                DataObject.Fields[ColumnTitleLinkID] = value;
            }
        }

        int IDbLinkObject.TableId
        {
            get
            {
                return GetInt32Data(ColumnTitleLinkTableID);
            }
            set
            {
                DataObject.Fields[ColumnTitleLinkTableID] = value;
            }
        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            get
            {
                // Resolved through the manager from the stored LinkID and LinkTableID.
                return _manager.GetLinkedObject(this);
            }
            set
            {
                // Null clears the link, writing 0 to both LinkID and LinkTableID.
                DataObject.Fields[ColumnTitleLinkID] = value == null ? 0 : value.ID;
                // A non-null value must also implement IDbDataObjectMetaData, or the cast throws
                // before Save runs.
                DataObject.Fields[ColumnTitleLinkTableID] = value == null ? 0 : ((IDbDataObjectMetaData) value).Table.LinkTableID;
                // Unlike the plain field setters, this one saves right away, so the new link is
                // written as soon as it is assigned.
                Save();
            }
        }

        #endregion

        /// <summary>
        /// One instance is shared by all source links and returned from GetMetaData.
        /// </summary>
        public static NextDbSourceLinkMetaData MetaData = new NextDbSourceLinkMetaData();
    }
}
