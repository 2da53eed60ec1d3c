namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the AWNode table.</summary>
    public interface IAWNodeProvider : IDataObjectProvider
    {
    }
}
