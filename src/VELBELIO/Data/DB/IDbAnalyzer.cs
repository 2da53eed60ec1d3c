namespace VELBELIO.Data.DB
{
    /// <summary>Checks a tree file; made by DbProviderFactory.CreateAnalyzer.</summary>
    public interface IDbAnalyzer
    {
    }
}
