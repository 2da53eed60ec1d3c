/*
 * Manages records that store a file hash per media file, keyed by media file ID, on the
 * DbDataManager base with an IMediaFileOriginalProvider as its data source. Besides lookup and
 * insert, it watches saves and invalidates the total media size held by the settings manager. That
 * happens when a record is added or removed, or when its hash changes.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Managers
{
  public class DbMediaFileOriginalManager : DbDataManager, IDbMediaFileOriginalManager
  {
    private readonly IMediaFileOriginalProvider _mediaFileOriginalProvider;
    /// <summary>
    /// Position of the FileHash column, found once in the constructor so that OnSaved can compare
    /// old and new hashes by index.
    /// </summary>
    private readonly int _hashColumnIndex;


    public DbMediaFileOriginalManager(IVelbelioDatabaseNext nextDb, IMediaFileOriginalProvider mediaFileOriginalProvider)
      : base(nextDb)
    {
      _mediaFileOriginalProvider = mediaFileOriginalProvider;
      // MetaData is a fixed table description from NextDbUtil and does not depend on the provider
      // assigned above.
      _hashColumnIndex = MetaData.Table.ColumnIndexFast("FileHash");
      OnProviderSetup(_mediaFileOriginalProvider);
    }

    protected override IDataObjectProvider DataProvider
    {
      get { return _mediaFileOriginalProvider; }
    }

    protected override IDbDataObject CreateDbDataObject(DF.DataObjects.IDataObject ido)
    {
      return new NextDbMediaFileOriginal(ido, this);
    }

    protected override IDbDataObjectMetaData MetaData
    {
      get { return NextDbUtil.MediaFileOriginal; }
    }

    #region IDbMediaFileOriginalManager Members

    public IDbMediaFileOriginal GetByMediaFileId(int mediaFileId)
    {
      return GetObjectByFilter<IDbMediaFileOriginal>("MediaFileID = ?", mediaFileId);
    }

    public IDbMediaFileOriginal Insert(int mediaFileId, string hash)
    {
      Dictionary<string, object> data = new Dictionary<string, object>();
      data["MediaFileID"] = mediaFileId;
      data["FileHash"] = hash;
      // Only MediaFileID and FileHash are set; any other columns are left to the base insert.
      return InsertNewDataObject<IDbMediaFileOriginal>(data);
    }

    protected override void OnSaved(DataEventArgs e)
    {
      base.OnSaved(e);
      // A save with exactly one side null, as on an insert or a removal, always invalidates the
      // total. With both sides present, only a change in the FileHash value does, so edits to
      // other columns leave the total alone.
      if ((e.NewValues != null && e.OldValues == null) || (e.NewValues == null && e.OldValues != null))
      {
        NextDB.DbSettingsManager.InvalidateTotalMediaSize();
      }
      else if (e.NewValues != null && e.OldValues != null && !Equals(e.NewValues[_hashColumnIndex], e.OldValues[_hashColumnIndex]))
      {
        NextDB.DbSettingsManager.InvalidateTotalMediaSize();
      }
    }

    #endregion
  }
}
