/*
 * Reads and writes fact-type records through a fact-type provider, built on the shared
 * DbDataManager base. The constructor stores the provider, creates a history description builder
 * and hands the provider to OnProviderSetup. The overrides supply the provider, the table metadata
 * and the NextDbFactType wrapper to the base class's generic get, insert, save and remove
 * operations. New fact types get a fixed set of default column values. Before any insert the
 * provider's auto-increment counter is raised to at least 1000, and each save raises FactTypeSaved
 * after the base save handling.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Data.NextDB.Utils;
using VELBELIO.Shared;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.NextDB.Managers
{
    public class DbFactTypeManager : DbDataManager, IDbFactTypeManager
    {
        private IFactTypeProvider _factTypeProvider;

        /// <summary>
        /// Lowest value the provider's auto-increment counter may hold when a fact type is
        /// inserted; CorrectIDValueBeforeInsert lifts the counter up to it.
        /// </summary>
        private const long FirstUserFactID = 1000;
        public event EventHandler<DataEventArgs> FactTypeSaved;

        protected override IVelbelioHistoryCommandDescBuilder HistoryCommandDescriptionBuilder { get; }
        public DbFactTypeManager(IVelbelioDatabaseNext nextDB, IFactTypeProvider factProvider)
            : base(nextDB)
        {
            _factTypeProvider = factProvider;
            HistoryCommandDescriptionBuilder = nextDB.CreateBuilderForManager<DbFactTypeManager>();
            // This runs after _factTypeProvider is assigned, so FactTypeProvider and DataProvider
            // already return the provider by this point.
            OnProviderSetup(_factTypeProvider);
        }

        protected override IDataObjectProvider DataProvider { get { return FactTypeProvider; } }
        public IFactTypeProvider FactTypeProvider { get { return _factTypeProvider; } }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.FactType; }
        }

        protected override IDbDataObject CreateDbDataObject(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return CreateDbDataObjectImpl(ido);
        }

        private NextDbFactType CreateDbDataObjectImpl(VELBELIO.Data.DF.DataObjects.IDataObject ido)
        {
            return new NextDbFactType(ido, this);
        }

        public IDbFactType CreateFactType()
        {
            return CreateFactTypeWithName(null);
        }
        public IDbFactType CreateFactTypeWithName(string name)
        {
            DateTime now = DateTimeProvider.Instance.CurrentUTC;
            // Values are passed by position, so their order must match the column order the base
            // insert expects. A null name becomes an empty string, and the create and update dates
            // share one timestamp.
            return CreateAndInsertDataObject<IDbFactType>(0,  //ID
                name ?? string.Empty,                     //Name
                string.Empty,                             //Abbreviation
                string.Empty,                             //Description
                0,                                        //Gender (Neuter)
                0,                                        //FactClass
                string.Empty,                             //Assoc
                null,                                     //Sentence
                now,                                      //CreateDate,
                now,                                      //UpdateDate,
                NextDB.SyncVersionManager.Version,              //SyncVersion,
                string.Empty                              //UID
                );
        }

        public IDbFactType Get(int id)
        {
            return (IDbFactType)GetDataObject(id);
        }

        public IDbFactType InsertObject(object[] data)
        {
            return (IDbFactType)InsertDataObject(data);
        }

        public bool SaveObject(IDbFactType dbDO)
        {
            return SaveDataObject(dbDO);
        }

        public bool RemoveObject(IDbFactType dbDO)
        {
            return RemoveDataObject(dbDO);
        }

        protected override void CorrectIDValueBeforeInsert(System.Collections.Generic.IDictionary<string, object> initialValues)
        {
            // If the counter is 12 it becomes 1000 before the base insert runs; if it is 1500 it
            // is left unchanged.
            if (FactTypeProvider.MaxAutoIncrementID < FirstUserFactID)
            {
                FactTypeProvider.MaxAutoIncrementID = FirstUserFactID;
            }
            base.CorrectIDValueBeforeInsert(initialValues);
        }

        public IList<IDbFactType> FindAllWithFactTypeInfo(FactTypeInfo info)
        {
            // Bitwise match: a fact type is returned when its FactClass shares any flag bit with
            // info. With info 6, FactClass values 2, 4 and 7 match but 1 does not.
            var result = GetObjectsByFilter<IDbFactType>("(FactClass & ?) > 0", (int)info);
            // A null result is replaced with an empty list, so callers never receive null.
            if (result == null) result = new List<IDbFactType>();
            return result;
        }
        public IList<IDbFactType> GetAll()
        {
            return GetAll<IDbFactType>();
        }
        public IEnumerable<IDbFactType> EnumerateAllObjects()
        {
            // Wraps the provider's raw enumeration; each raw object is turned into an IDbFactType
            // through Get as the sequence is walked.
            return new DbObjectsEnumerable<IDbFactType>(DataProvider.EnumerateAllObjects(false, null), Get<IDbFactType>);
        }
        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);
            // Raised after base.OnSaved; the null-conditional call makes a save with no
            // subscribers a no-op here.
            FactTypeSaved?.Invoke(this, e);
        }
    }
}
