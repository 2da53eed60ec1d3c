namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Table layout and incoming links of a record type.
    /// </summary>
    public interface IDbDataObjectMetaData
    {
        DbTable Table { get; }

        DbLink[] Link { get; }
    }
}
