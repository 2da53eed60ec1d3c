/*
 * Plain data holders for a publication. The short form carries what IPublicationShortInfo exposes,
 * and PublicationInfo adds creation and modification dates. Neither type validates or computes
 * anything.
 */
using System;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers.Data
{
    internal class PublicationInfoShort : IPublicationShortInfo
    {
        public PublicationID ID { get; set; }

        /// <summary>
        /// Size in kilobytes
        /// </summary>
        public int Size { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public PublicationAttributes Attributes { get; set; }

        public PublicationCategory Category { get; set; }

        public int Context { get; set; }
    }

    internal class PublicationInfo : PublicationInfoShort
    {
        public DateTime CreateDate { get; set; }

        public DateTime ModifyDate { get; set; }
    }
}
