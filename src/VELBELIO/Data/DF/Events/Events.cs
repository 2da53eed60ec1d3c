// Namespace imported by the DNA match manager; it declares no types of its own.
namespace VELBELIO.Data.DF.Events
{
}
