namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbWatermark.</summary>
    public interface IDbWatermark : IDbDataObject
    {
        string Name { get; set; }
        string Options { get; set; }
    }
}
