// Namespace imported by the change log manager interface; it declares no types of its own.
namespace VELBELIO.Data.DF.User.UndoRedo.ChangeLog
{
}
