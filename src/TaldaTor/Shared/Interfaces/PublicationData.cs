/*
 * Carries a whole publication, including its XML text and its creation and modification times,
 * between the host and this code.
 */
using System;

namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Publication data exchanged with the host.</summary>
    public class PublicationData
    {
        public PublicationID ID { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public PublicationCategory Category { get; set; }

        public PublicationAttributes Attributes { get; set; }

        public int Context { get; set; }

        public string Xml { get; set; }

        /// <summary>
        /// A DateTime that is never set stays DateTime.MinValue, because no default is given here.
        /// </summary>
        public DateTime CreateDate { get; set; }

        public DateTime ModifyDate { get; set; }
    }
}
