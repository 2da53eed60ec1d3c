namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbMediaFileOriginal.</summary>
    public interface IDbMediaFileOriginal : IDbDataObject
    {
    }
}
