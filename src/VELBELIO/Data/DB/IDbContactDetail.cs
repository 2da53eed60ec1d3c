namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbContactDetail.</summary>
    public interface IDbContactDetail : IDbDataObject
    {
        long? PersonID { get; set; }
        string GuestID { get; set; }
    }
}
