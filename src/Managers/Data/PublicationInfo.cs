/*
 * Internal data holder implementing IPublicationInfo. Every member is a plain auto-property, so
 * values set by a caller come back unchanged, with no validation.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Managers.Data
{
    class PublicationInfo : IPublicationInfo
    {
        public PublicationID ID { get; set; }
        public int Size { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public PublicationAttributes Attributes { get; set; }
        public PublicationCategory Category { get; set; }
        public int Context { get; set; }
		public System.DateTime CreateDate { get; set; }
		public System.DateTime ModifyDate { get; set; }
	}
}
