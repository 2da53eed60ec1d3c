using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.NextDB;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.SQLiteImpl.Providers
{
    /// <summary>Links of media files to records (the MediaLink table).</summary>
    public class SQLiteMediaLinkProvider : SQLiteDataObjectProvider, IMediaLinkProvider
    {
        public SQLiteMediaLinkProvider(SQLiteStorage storage)
            : base(storage, ((IDbDataObjectMetaData)NextDbUtil.MediaLink).Table)
        {
        }

        #region Pending

        public long GetCount(bool useMainDb)
        {
            throw new NotImplementedException();
        }

        public Task<long> GetCount(int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public Task<long> GetCountOfAllMediaLinksLinkedToObject(int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public Task<long> GetCountOfMediaLinksLinkedToMasterSource(int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public long GetNumberOfMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId)
        {
            throw new NotImplementedException();
        }

        public bool HasMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId)
        {
            throw new NotImplementedException();
        }

        public void ProcessMediaLinks(Action<long, long, long> action, string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public void ProcessUniqueMediaFileIDs(Action<long> action, string filter, params object[] parameters)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedAllMediaLinksLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public Task<IUpdatableSortedDataProvider> GetSortedMediaLinksLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        public Task<IIndexCustomDataProvider> GetSortedByOwnerStringRepresentation(int mediaFileId, PersonFormatInfo personFormatInfo, string personNameFormat, TemplatizedSourceFormatInfo sourceFormatInfo, RelationshipFormatInfo relationshipFormatInfo, TemplatizedCitationFormatInfo citationFormatInfo, bool useMainDb, CancellationToken ct)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
