namespace TaldaTor.Shared.Interfaces
{
    /// <summary>Column names of the Publication table used when reading single fields.</summary>
    public static class PublicationContract
    {
        public const string ID = "ID";
        public const string Type = "Type";
    }
}
