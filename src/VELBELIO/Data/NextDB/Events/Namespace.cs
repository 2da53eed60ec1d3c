namespace VELBELIO.Data.NextDB.Events
{
    // Declares the namespace that files import; no type of it is used here.
}
