namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Base of the legacy record classes.
    /// </summary>
    public abstract class DbDataObject
    {
    }
}
