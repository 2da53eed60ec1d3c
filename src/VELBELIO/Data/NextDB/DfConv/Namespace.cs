namespace VELBELIO.Data.NextDB.DfConv
{
    // Declares the namespace that files import; no type of it is used here.
}
