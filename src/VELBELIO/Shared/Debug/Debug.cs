// Namespace imported by files of the library; it declares no types of its own.
namespace VELBELIO.Shared.Debug
{
}
