namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Data type of a table column. The metadata files use several spellings for one type; they are aliases.
    /// </summary>
    public enum ColumnType
    {
        String = 0,
        Text = 1,
        Int32 = 2,
        Int64 = 3,
        Boolean = 4,
        DateTime = 5,
        Single = 6,
        Guid = 7,
        Blob = 8,
        Byte = 9,

        STRING = String,
        VarChar = String,
        CharArray = String,
        StringLimited = String,

        TextType = Text,
        Memo = Text,
        MemoText = Text,
        HugeText = Text,

        Int = Int32,
        Integer = Int32,
        INTEGER = Int32,
        IntType = Int32,

        Long = Int64,

        Bool = Boolean,
        BOOLEAN = Boolean,

        DATETIME = DateTime,
        DateTimeType = DateTime,

        GUID = Guid,

        Binary = Blob,
        NBinary = Blob,

        ctString = String,
        ctText = Text,
        ctInt32 = Int32,
        ctBoolean = Boolean,
        ctDatetime = DateTime,
        ctBlob = Blob,
        ctByte = Byte
    }
}
