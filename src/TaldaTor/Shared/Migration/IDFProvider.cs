namespace TaldaTor.Shared.Migration
{
    /// <summary>Source of records for a migration step.</summary>
    public interface IDFProvider
    {
        long GetCount();
    }
}
