namespace TaldaTor.Common.Interfaces
{
    // Declares the namespace that files import; no type of it is used here.
}
