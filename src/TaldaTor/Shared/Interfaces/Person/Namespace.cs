namespace TaldaTor.Shared.Interfaces.Person
{
    // Declares the namespace that files import; no type of it is used here.
}
