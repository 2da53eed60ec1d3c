namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the AWNodeMedia table.</summary>
    public interface IAWNodeMediaProvider : IDataObjectProvider
    {
    }
}
