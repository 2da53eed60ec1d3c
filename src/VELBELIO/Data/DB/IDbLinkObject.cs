namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A record that points at a record of any table through a (LinkId, TableId) pair.
    /// </summary>
    public interface IDbLinkObject
    {
        int LinkId { get; set; }

        int TableId { get; set; }

        IDbDataObject LinkedDataObject { get; set; }
    }
}
