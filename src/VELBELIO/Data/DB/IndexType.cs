namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Index declared for a table column. The metadata files use several spellings for one kind; they are aliases.
    /// </summary>
    public enum IndexType
    {
        None = 0,
        Index = 1,
        Unique = 2,
        Primary = 3,
        ForeignKey = 4,
        Key = 5,
        Clustered = 6,
        Native = 7,

        NonUnique = Index,
        Normal = Index,
        Search = Index,
        GreateIndex = Index,

        PrimaryKey = Primary,
        PrimaryIndex = Primary
    }
}
