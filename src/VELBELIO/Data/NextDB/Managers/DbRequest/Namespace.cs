namespace VELBELIO.Data.NextDB.Managers.DbRequest
{
    // Declares the namespace that files import; no type of it is used here.
}
