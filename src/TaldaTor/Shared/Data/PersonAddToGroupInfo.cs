using VELBELIO.Data.DF.DataObjectProvider;

namespace TaldaTor.Shared.Data
{
    /// <summary>Request to add one person to a group, in the quarter GroupType names.</summary>
    public class PersonAddToGroupInfo
    {
        public long GroupId { get; set; }

        public GroupType GroupType { get; set; }

        public long PersonIdToAdd { get; set; }
    }
}
