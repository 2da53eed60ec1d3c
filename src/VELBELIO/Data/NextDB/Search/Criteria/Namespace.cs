namespace VELBELIO.Data.NextDB.Search.Criteria
{
    // Declares the namespace that files import; no type of it is used here.
}
