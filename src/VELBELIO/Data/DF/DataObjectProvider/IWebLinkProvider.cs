namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the WebLink table.</summary>
    public interface IWebLinkProvider : IDataObjectProvider
    {
    }
}
