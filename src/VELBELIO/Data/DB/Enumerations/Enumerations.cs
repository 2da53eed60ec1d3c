// Namespace imported by record files; it declares no types of its own.
namespace VELBELIO.Data.DB.Enumerations
{
}
