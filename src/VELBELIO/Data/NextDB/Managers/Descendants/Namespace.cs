namespace VELBELIO.Data.NextDB.Managers.Descendants
{
    // Declares the namespace that files import; no type of it is used here.
}
