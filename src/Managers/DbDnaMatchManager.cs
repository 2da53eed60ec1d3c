/*
 * Wraps an IDnaMatchProvider so that the DbDataManager base class can return its data as
 * NextDbDnaMatch objects. The constructor hands the provider to OnProviderSetup. The base class
 * then uses the DataProvider, MetaData and CreateDbDataObject overrides to find and wrap records.
 * GetDnaMatches runs a filtered query for one DNA fact.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Events;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbDnaMatchManager : DbDataManager, IDbDnaMatchManager
    {
        private readonly IDnaMatchProvider _dnaMatchProvider;

        public DbDnaMatchManager(IVelbelioDatabaseNext nextDb, IDnaMatchProvider dnaMatchProvider)
            : base(nextDb)
        {
            _dnaMatchProvider = dnaMatchProvider;
            // The field is assigned before OnProviderSetup runs, so DataProvider already returns
            // this provider if setup reads it.
            OnProviderSetup(_dnaMatchProvider);
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return _dnaMatchProvider; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbDnaMatch(ido, this);
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.DnaMatch;  }
        }

        public IEnumerable<IDbDnaMatch> GetDnaMatches(long dnaFactId)
        {
            // The ? placeholder takes its value from the argument array, so every match whose
            // DnaFactID equals dnaFactId is returned.
            return GetObjectsByFilter<IDbDnaMatch>("DnaFactID = ?", new object[] {dnaFactId});
        }
    }
}
