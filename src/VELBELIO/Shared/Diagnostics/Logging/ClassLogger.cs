namespace VELBELIO.Shared.Diagnostics.Logging
{
    /// <summary>
    /// Per-class logger; the files only alias it.
    /// </summary>
    public class ClassLogger
    {
    }
}
