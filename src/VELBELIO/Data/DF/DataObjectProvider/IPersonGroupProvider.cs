namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the PersonGroup table: colored groups of people.</summary>
    public interface IPersonGroupProvider : IDataObjectProvider, IPersonGroup
    {
    }
}
