namespace VELBELIO.Data.NextDB.Objects.Base
{
    // Declares the namespace that files import; no type of it is used here.
}
