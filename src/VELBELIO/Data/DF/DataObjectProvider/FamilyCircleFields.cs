namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Column names of the rows of the family-circle sorted provider.</summary>
    public static class FamilyCircleFields
    {
        public const string IDTitle = "ID";
        public const string NameTitle = "Name";
        public const string AgeTitle = "Age";
    }
}
