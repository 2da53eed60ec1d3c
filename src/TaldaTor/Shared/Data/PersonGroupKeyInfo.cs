using VELBELIO.Data.DF.DataObjectProvider;

namespace TaldaTor.Shared.Data
{
    /// <summary>A person group's ID and root person plus the quarter the person is in.</summary>
    public class PersonGroupKeyInfo : PersonGroupBaseInfo
    {
        public PersonGroupKeyInfo(long id, long rootPersonId, GroupType groupType)
            : base(id, rootPersonId)
        {
            GroupType = groupType;
        }

        public GroupType GroupType { get; }
    }
}
