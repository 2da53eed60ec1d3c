namespace VELBELIO.Data.DB
{
    /// <summary>Gathers a tree's media files into its media folder (IVelbelioDatabaseNext.CreateMediaConsolidator).</summary>
    public interface IMediaConsolidator
    {
        /// <summary>Copies the media files that lie outside the media folder into it; returns how many were copied.</summary>
        int Consolidate();
    }
}
