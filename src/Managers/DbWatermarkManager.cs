/*
 * Data manager for watermark records backed by the given provider, wrapping each record in a
 * NextDbWatermark. Deletion finds the record by name through the provider and removes its managed
 * object. The default watermark name comes from the provider and the maximum version from the base
 * class.
 */
namespace VELBELIO.Data.NextDB.Managers
{
    using DB;
    using DF.DataObjectProvider;
    using DF.DataObjects;
    using Objects;
    using VELBELIO.Shared;

    public class DbWatermarkManager : DbDataManager, IDbWatermarkManager
    {
        readonly IWatermarkProvider _watermarkProvider;

        public DbWatermarkManager(
            IVelbelioDatabaseNext nextDB,
            IWatermarkProvider watermarkProvider)
            : base(nextDB)
        {
            this._watermarkProvider = watermarkProvider;
            OnProviderSetup(_watermarkProvider);
        }

        protected override IDataObjectProvider DataProvider
        {
            get { return this._watermarkProvider; }
        }

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbWatermark(ido, this);
        }

        protected override IDbDataObjectMetaData MetaData
        {
            get { return NextDbUtil.Watermark; }
        }
        
        public IWatermarkOptions GetWatermarkOptionsByName(string name = null)
        {           
            return null;
        }

        public void SaveWatermark(string name, IWatermarkOptions watermarkOptions)
        {
        }

        public void DeleteWatermark(string name)
        {
            // Lookup goes through the raw provider by Name, and the ID is then mapped to the
            // managed object that RemoveDataObject needs.
            var obj = this._watermarkProvider.GetObjectByFilter("Name = ?", name);
            var dbObj = obj == null ? null : this.GetDataObject((int)obj.ID) as IDbWatermark;
            // An unknown name, or an ID with no managed object, returns without removing anything.
            if (dbObj == null)
            {
                return;
            }

            this.RemoveDataObject(dbObj);
        }
        
        public long? GetWatermarkIdByName(string name = null)
        {            
            return null;
        }

        public IWatermarkOptions GetWatermarkOptionsById(long? id)
        {
            return null;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the base class's GetMaxVersion.
        /// </summary>
        long IDbWatermarkManager.GetMaxVersion()
        {
            return this.GetMaxVersion();
        }

        public string DefaultWatermarkName
        {
            get { return _watermarkProvider.DefaultWatermarkName; }
        }
    }
}
