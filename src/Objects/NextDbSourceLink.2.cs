/*
 * Presents a stored source-link row that ties a source (SourceID) to a linked object named by
 * LinkID and LinkTableID, as IDbSourceLink and IDbLinkObject. The four ratings Source, Clarity,
 * Information and Evidence are each a nullable bool packed into two bits of the single CalcFlags
 * integer through Pack and Unpack. The associated fact and the linked object are looked up through
 * the IDbCitationLinkManager given at construction. Setting LinkedDataObject writes both link
 * columns and saves the record immediately.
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
    #region NextDbSourceLink

    public sealed class NextDbSourceLink : NextDbRecord, IDbSourceLink
    {
        public const string ColumnTitleLinkID = "LinkID",
                            ColumnTitleLinkTableID = "LinkTableID",
                            ColumnTitleSourceID = "SourceID",
                            ColumnTitleIsSource = "IsSource",
                            ColumnTitleStars = "Stars",
                            ColumnTitleCalcFlags = "CalcFlags",
                            ColumnTitleCalculated = "Calculated",
                            ColumnTitleJustification = "Justification",
                            ColumnTitleExternalID = "ExternalID",
                            ColumnTitleCreateDate = "CreateDate",
                            ColumnTitleUpdateDate = "UpdateDate",
                            ColumnTitleUID = "UID";

        /// <summary>
        /// Each mask selects one two-bit field of CalcFlags: bits 0-1, 2-3, 4-5 and 6-7 in the
        /// order declared.
        /// </summary>
        public static readonly int SourceMask = 0x3;
        public static readonly int ClarityMask = 0xC;
        public static readonly int InformationMask = 0x30;
        public static readonly int EvidenceMask = 0xC0;

        public static NextDbSourceLinkMetaData MetaData = new NextDbSourceLinkMetaData();

        private VELBELIO.Data.NextDB.Managers.IDbCitationLinkManager _manager;

        public NextDbSourceLink(IDataObject dataObj,
                                VELBELIO.Data.NextDB.Managers.IDbCitationLinkManager manager)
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

        int IDbSourceLink.SourceID
        {
            get
            {
                return GetInt32Data(ColumnTitleSourceID);
            }
            set
            {
                DataObject[ColumnTitleSourceID] = value;
            }
        }

        string IDbSourceLink.ExternalID
        {
            get
            {
                return (string)DataObject[ColumnTitleExternalID] ?? string.Empty;
            }
            set
            {
                // Null is stored as an empty string, not null as in NextDbSource, and a stored
                // null still reads back as "".
                DataObject[ColumnTitleExternalID] = value ?? string.Empty;
            }
        }


        /// <summary>
        /// Unboxing cast: the IsSource column must hold a bool, or reading fails.
        /// </summary>
        bool IDbSourceLink.IsSource
        {
            get
            {
                return (bool)DataObject[ColumnTitleIsSource];
            }
            set
            {
                DataObject[ColumnTitleIsSource] = value;
            }
        }

        int IDbSourceLink.Stars
        {
            get
            {
                return GetInt32Data(ColumnTitleStars);
            }
            set
            {
                DataObject[ColumnTitleStars] = value;
            }
        }

        /// <summary>
        /// Decodes one two-bit field: 0 is null, 1 is false, and 2 or 3 are true. The mask must be
        /// 0x3 shifted left by an even count, since any other mask never reaches 0x3 in the loop.
        /// </summary>
        private bool? Unpack(int mask)
        {
            var compactBit = GetInt32Data(ColumnTitleCalcFlags) & mask;
            // Shifts the mask and the isolated bits right two at a time until the field sits in
            // bits 0-1. With CalcFlags 0x24 and InformationMask 0x30, 0x20 becomes 0x8 and then
            // 0x2, which decodes as true. ClarityMask gives 0x4, then 1, which decodes as false.
            while (mask != 0x3)
            {
                mask >>= 2;
                compactBit >>= 2;
            }
            switch (compactBit)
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
        /// Encodes null as 0, false as 1 and true as 2, then writes the cleared field and ORs in
        /// the shifted code, so the other three ratings keep their bits. Setting Evidence to true
        /// shifts 2 left three times to 0x80.
        /// </summary>
        private void Pack(int mask, bool? value)
        {
            int compactBit = value != null ? (value.Value == false ? 1 : 2) : 0;
            // The field is cleared and written back before the new code is ORed in, so DataObject
            // is assigned twice per call.
            DataObject[ColumnTitleCalcFlags] = (
                GetInt32Data(ColumnTitleCalcFlags) & ~mask);
            while (mask != 0x3)
            {
                mask >>= 2;
                compactBit <<= 2;
            }
            DataObject[ColumnTitleCalcFlags] =
                (GetInt32Data(ColumnTitleCalcFlags) | compactBit);
        }

        bool? IDbSourceLink.Source
        {
            get
            {
                return Unpack(SourceMask);
            }
            set
            {
                Pack(SourceMask, value);
            }
        }

        bool? IDbSourceLink.Clarity
        {
            get
            {
                return Unpack(ClarityMask);
            }
            set
            {
                Pack(ClarityMask, value);
            }
        }

        bool? IDbSourceLink.Information
        {
            get
            {
                return Unpack(InformationMask);
            }
            set
            {
                Pack(InformationMask, value);
            }
        }

        bool? IDbSourceLink.Evidence
        {
            get
            {
                return Unpack(EvidenceMask);
            }
            set
            {
                Pack(EvidenceMask, value);
            }
        }

        bool IDbSourceLink.Calculated
        {
            get
            {
                return (bool)DataObject[ColumnTitleCalculated];
            }
            set
            {
                DataObject[ColumnTitleCalculated] = value;
            }
        }

        string IDbSourceLink.Justification
        {
            get
            {
                // Reads and writes by column position 8 through GetData/SetData; null is stored as
                // an empty string.
                return GetData<string>(8) ?? string.Empty;
            }
            set
            {
                SetData(8, value ?? string.Empty);
            }
        }

        IDbFact IDbSourceLink.AssociatedFact
        {
            get
            {
                return _manager.GetAssociatedFact(this);
            }
        }

        int IDbSourceLink.AssociatedFactID
        {
            get
            {
                return _manager.GetAssociatedFactID(this);
            }
        }

        /// <summary>
        /// Orders by ToString text; a null argument or one that is not an IDbSourceLink raises
        /// ArgumentException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            var source = obj as IDbSourceLink;
            if (source != null)
            {
                return ToString().CompareTo(source.ToString());
            }
            var sb = new StringBuilder();
            sb.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(sb.ToString());
        }

        public override DateTime CreateDate
        {
            get
            {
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
                DataObject[ColumnTitleUpdateDate] = value;
            }
        }

        int IDbLinkObject.LinkId
        {
            get
            {
                return GetInt32Data(ColumnTitleLinkID);
            }
            set
            {
                // Writes only LinkID, without saving; LinkedDataObject's setter updates both link
                // columns and saves.
                DataObject[ColumnTitleLinkID] = value;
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
                DataObject[ColumnTitleLinkTableID] = value;
            }

        }

        IDbDataObject IDbLinkObject.LinkedDataObject
        {
            get
            {
                return _manager.GetLinkedObject(this);
            }
            set
            {
                // Null sets both link columns to 0. Otherwise the table ID comes from the object's
                // own metadata, so value must also implement IDbDataObjectMetaData or the cast
                // throws. The record is saved right away.
                DataObject[ColumnTitleLinkID] = value == null ? 0 : value.ID;
                DataObject[ColumnTitleLinkTableID] =
                    value == null ? 0 : ((IDbDataObjectMetaData)value).Table.LinkTableID;
                Save();
            }
        }
    }

    #endregion

}
