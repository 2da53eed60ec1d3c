namespace VELBELIO.Data.DB
{
    /// <summary>Checks a tree file; made by DbProviderFactory.CreateAnalyzer.</summary>
    public interface IDbAnalyzer
    {
        /// <summary>True when the file passes the check.</summary>
        bool Analyze(string filename);
    }
}
