/*
 * Data manager for media-file original records, each linking a media file ID to a file hash,
 * backed by the given provider. Lookups and inserts go through base-class helpers. Saves that
 * change stored media invalidate the settings manager's total media size.
 */
namespace VELBELIO.Data.NextDB.Managers
{
	using System.Collections.Generic;

    using DB;
	using DF.DataObjectProvider;
    using DF.DataObjects;
    using Objects;
    using Utils;

    public class DbMediaFileOriginalManager : DbDataManager, IDbMediaFileOriginalManager
	{
        private readonly IMediaFileOriginalProvider _mediaFileOriginalProvider;
        private readonly int _hashColumnIndex;

        public DbMediaFileOriginalManager(
			IVelbelioDatabaseNext nextDb,
			IMediaFileOriginalProvider mediaFileOriginalProvider)
			: base(nextDb)
		{
			_mediaFileOriginalProvider = mediaFileOriginalProvider;
            // The column position is resolved once, so OnSaved can compare the hash in the raw
            // value arrays by index.
            _hashColumnIndex = MetaData.Table.ColumnIndexFast("FileHash");

            // Runs after the field is set, so DataProvider already returns the provider during
            // setup.
            OnProviderSetup(_mediaFileOriginalProvider);
        }

        protected override IDataObjectProvider DataProvider => _mediaFileOriginalProvider;

        protected override IDbDataObject CreateDbDataObject(IDataObject ido)
        {
            return new NextDbMediaFileOriginal(ido, this);
        }

        protected override IDbDataObjectMetaData MetaData => NextDbUtil.MediaFileOriginal;

        public IDbMediaFileOriginal GetByMediaFileId(int mediaFileId)
        {
            return this.GetObjectByFilter<IDbMediaFileOriginal>("MediaFileID = ?", mediaFileId);
        }

        public IDbMediaFileOriginal Insert(int mediaFileId, string hash)
        {
            return this.InsertNewDataObject<IDbMediaFileOriginal>(
                new Dictionary<string, object>
                {
                    { "MediaFileID", mediaFileId },
                    { "FileHash", hash }
                });
        }

        protected override void OnSaved(DataEventArgs e)
        {
            base.OnSaved(e);

            // Exactly one side present means an insert or a delete, and either one changes the
            // media total.
            if (((e.NewValues != null) && (e.OldValues == null)) 
                || 
                ((e.NewValues == null) && (e.OldValues != null)))
            {
                NextDB.DbSettingsManager.InvalidateTotalMediaSize();
                return;
            }

            if ((e.NewValues != null) && (e.OldValues != null))
            {
                // An update counts only when the hash changed; changing other fields with the same
                // hash leaves the total alone.
                if (!Equals(e.NewValues[_hashColumnIndex], e.OldValues[_hashColumnIndex]))
                {
                    NextDB.DbSettingsManager.InvalidateTotalMediaSize();
                }
            }
        }
    }
}
