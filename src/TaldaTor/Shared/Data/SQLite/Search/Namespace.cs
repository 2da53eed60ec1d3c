namespace TaldaTor.Shared.Data.SQLite.Search
{
    // Declares the namespace that files import; no type of it is used here.
}
