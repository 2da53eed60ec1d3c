namespace TaldaTor.Shared.Data
{
    /// <summary>Quarter of a four-colour group (father's father ... mother's mother), stored as 1-4.</summary>
    public enum ColorIndex
    {
        No = 0,
        FF = 1,
        FM = 2,
        MF = 3,
        MM = 4
    }
}
