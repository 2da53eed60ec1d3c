namespace VELBELIO.Sources
{
    /// <summary>Kind of a master source (MasterSource.SourceType).</summary>
    public enum SourceType
    {
    }
}
