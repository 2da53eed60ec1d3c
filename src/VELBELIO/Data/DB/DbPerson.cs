namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Legacy record class; it names the item type of change entries.
    /// </summary>
    public class DbPerson : DbDataObject
    {
    }
}
