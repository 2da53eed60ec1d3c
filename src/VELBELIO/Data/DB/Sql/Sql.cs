// Namespace imported by the SQL generator; it declares no types of its own.
namespace VELBELIO.Data.DB.Sql
{
}
