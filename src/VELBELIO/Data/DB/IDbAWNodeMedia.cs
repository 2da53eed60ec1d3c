namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbAWNodeMedia.</summary>
    public interface IDbAWNodeMedia : IDbDataObject
    {
    }
}
