namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbContact.</summary>
    public interface IDbContact : IDbDataObject
    {
    }
}
