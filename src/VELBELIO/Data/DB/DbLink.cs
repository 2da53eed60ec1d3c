namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Declares that rows of another table point at a record through one of their columns, and what
    /// happens to those rows when the record is removed.
    /// </summary>
    public class DbLink
    {
        public DbLink(IDbDataObjectMetaData dataObject, int columnIndex, LinkRemove linkRemove)
        {
            DataObject = dataObject;
            ColumnIndex = columnIndex;
            LinkRemove = linkRemove;
        }

        /// <summary>
        /// Metadata of the linking table.
        /// </summary>
        public IDbDataObjectMetaData DataObject { get; }

        /// <summary>
        /// Position of the linking column in that table.
        /// </summary>
        public int ColumnIndex { get; }

        public LinkRemove LinkRemove { get; }
    }
}
