namespace TaldaTor.Shared.Data
{
    /// <summary>A person group's ID and root person.</summary>
    public class PersonGroupBaseInfo
    {
        public PersonGroupBaseInfo(long id, long rootPersonId)
        {
            ID = id;
            RootPersonID = rootPersonId;
        }

        public long ID { get; }

        public long RootPersonID { get; }
    }
}
