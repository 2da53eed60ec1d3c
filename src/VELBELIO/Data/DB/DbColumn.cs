namespace VELBELIO.Data.DB
{
    /// <summary>
    /// One column of a table: name, type, size limit, index and load mode.
    /// </summary>
    public class DbColumn
    {
        public DbColumn(string name, ColumnType type, int size, IndexType index, LoadType load)
        {
            Name = name;
            Type = type;
            Size = size;
            IndexType = index;
            LoadType = load;
            AllowDBNull = true;
        }

        public DbColumn(string name, ColumnType type, int size, IndexType index)
            : this(name, type, size, index, LoadType.Default)
        {
        }

        public DbColumn(string name, ColumnType type, int size)
            : this(name, type, size, IndexType.None, LoadType.Default)
        {
        }

        public DbColumn(string name, ColumnType type)
            : this(name, type, 0, IndexType.None, LoadType.Default)
        {
        }

        /// <summary>
        /// A column given only by name holds an integer.
        /// </summary>
        public DbColumn(string name)
            : this(name, ColumnType.Int32, 0, IndexType.None, LoadType.Default)
        {
        }

        public string Name { get; }

        public ColumnType Type { get; }

        /// <summary>
        /// Maximum length for text columns; 0 means no limit.
        /// </summary>
        public int Size { get; }

        public IndexType IndexType { get; set; }

        public LoadType LoadType { get; set; }

        public bool AllowDBNull { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
