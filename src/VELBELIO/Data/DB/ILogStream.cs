namespace VELBELIO.Data.DB
{
    /// <summary>The target of a database's change logging (IVelbelioDatabaseNext.StartLogging).</summary>
    public interface ILogStream
    {
        void Write(string text);
    }
}
