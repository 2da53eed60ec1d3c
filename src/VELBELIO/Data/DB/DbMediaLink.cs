namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Legacy record class; its static Table serves as the lock for media link updates.
    /// </summary>
    public class DbMediaLink : DbDataObject
    {
        public static readonly DbTable Table = new DbTable("MediaLink", "MediaLinks", new DbColumn[0]);
    }
}
