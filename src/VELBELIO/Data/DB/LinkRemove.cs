namespace VELBELIO.Data.DB
{
    /// <summary>
    /// What happens to rows that link to a removed record: Remove (and its cascade aliases) deletes them,
    /// every other value sets their link column to null.
    /// </summary>
    public enum LinkRemove
    {
        Default = 0,
        SetNull = 1,
        Skip = 2,
        Restrict = 3,
        Delayed = 4,
        Link = 5,
        Remove = 6,

        SetNULL = SetNull,
        Nullify = SetNull,

        Cascade = Remove,
        CascadeDelete = Remove,
        CascadeRemove = Remove,
        DependentOnly = Remove,
        Both = Remove
    }
}
