namespace VELBELIO.Data.NextDB.Tables
{
    /// <summary>Column indices of the Fact table (positions in NextDBFactMetaData).</summary>
    public static class eCols
    {
        public const int LinkID = 1;
        public const int LinkTableID = 2;
        public const int Private = 4;
        public const int Preferred = 5;
        public const int Date = 6;
        public const int Text = 8;
        public const int Status = 13;
    }
}
