namespace VELBELIO.Data.NextDB.Managers.ImportAdapter
{
    // Declares the namespace that files import; no type of it is used here.
}
