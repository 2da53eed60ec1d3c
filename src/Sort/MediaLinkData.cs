/*
 * Immutable value holding one media link: which file is linked, to which owner in which table, for
 * which fact, with a title and a person sex; the constructor's sex argument is stored as
 * PersonSex.
 */
namespace VELBELIO.Data.NextDB.Sort
{
    public struct MediaLinkData
    {
        public int MediaLinkId { get; }
        public int MediaFileId { get; }
        public int OwnerTableId { get; }
        public int OwnerId { get; }
        public int FactId { get; }
        public string Title { get; }
        public string PersonSex { get; }

        public MediaLinkData(int mediaLinkId, int mediaFileId, int ownerTableId, int ownerId, int factId, string title, string sex)
        {
            MediaLinkId = mediaLinkId;
            MediaFileId = mediaFileId;
            OwnerTableId = ownerTableId;
            OwnerId = ownerId;
            FactId = factId;
            Title = title;
            PersonSex = sex;
        }
    }
}
