/*
 * Keeps the data source for SQL generation; each constructor stores one of two sources and leaves
 * the other field null.
 */
using TaldaTor.Shared.Controllers;
using VELBELIO.Data.DB.Sql;

namespace VELBELIO.Data.DB.SQLite
{
   public partial class SQLGenerator
   {
      private TaldaTor.Shared.Interfaces.IDataService _service;
      private VELBELIO.Data.NextDB.IVelbelioDatabaseNext _databaseNext;

      public SQLGenerator(TaldaTor.Shared.Interfaces.IDataService service)
      {
         _service = service;
      }

      /// <summary>
      /// Sets only _databaseNext, so _service stays null for instances built this way.
      /// </summary>
      public SQLGenerator(VELBELIO.Data.NextDB.IVelbelioDatabaseNext databaseNext)
      {
         _databaseNext = databaseNext;
      }
   }
}
