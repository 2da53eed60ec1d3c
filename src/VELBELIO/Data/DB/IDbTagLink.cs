namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbTagLink.</summary>
    public interface IDbTagLink : IDbDataObject, IDbLinkObject
    {
    }
}
