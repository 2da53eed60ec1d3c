namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the FactType table.</summary>
    public interface IFactTypeProvider : IDataObjectProvider
    {
        /// <summary>The last id given by the table's auto increment.</summary>
        long MaxAutoIncrementID { get; set; }
    }
}
