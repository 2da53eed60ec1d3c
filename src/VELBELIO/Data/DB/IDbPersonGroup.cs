namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbPersonGroup.</summary>
    public interface IDbPersonGroup : IDbDataObject
    {
    }
}
