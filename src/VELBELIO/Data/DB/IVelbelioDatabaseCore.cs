namespace VELBELIO.Data.DB
{
    /// <summary>The part of a database that is common to every back end.</summary>
    public interface IVelbelioDatabaseCore
    {
        IVelbelioFileDatabase Storage { get; }

        bool IsOpen { get; }

        string FileName { get; }

        string MediaDirectory { get; }

        bool CompactAndRepairDatabase();

        void Close();
    }
}
