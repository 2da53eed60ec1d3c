namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Person-group operations, implemented by the person-group manager.</summary>
    public interface IPersonGroup
    {
    }
}
