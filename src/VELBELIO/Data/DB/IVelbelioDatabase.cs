namespace VELBELIO.Data.DB
{
    /// <summary>The database of the earlier record classes; kept only as a property type.</summary>
    public interface IVelbelioDatabase
    {
    }
}
