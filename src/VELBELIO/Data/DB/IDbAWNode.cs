namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbAWNode.</summary>
    public interface IDbAWNode : IDbDataObject
    {
    }
}
