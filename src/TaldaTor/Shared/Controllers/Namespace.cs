namespace TaldaTor.Shared.Controllers
{
    // Declares the namespace that files import; no type of it is used here.
}
