/*
 * Declares an internal journal manager implementing IDbJournalManager, with no members of its own.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Data.NextDB.Objects;

namespace VELBELIO.Data.NextDB.Managers
{
  internal class DbJournalManager : IDbJournalManager
  {
  }
}
