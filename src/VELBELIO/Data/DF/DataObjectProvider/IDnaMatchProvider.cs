namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the DnaMatch table.</summary>
    public interface IDnaMatchProvider : IDataObjectProvider
    {
    }
}
