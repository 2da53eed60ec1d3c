namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbDnaMatch.</summary>
    public interface IDbDnaMatch : IDbDataObject
    {
    }
}
