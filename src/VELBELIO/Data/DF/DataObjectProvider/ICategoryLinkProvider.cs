namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the TagLink table.</summary>
    public interface ICategoryLinkProvider : IDataObjectProvider
    {
    }
}
