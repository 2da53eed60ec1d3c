using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaldaTor.Shared;
using VELBELIO.Shared;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Provider of the MediaLink table.</summary>
    public interface IMediaLinkProvider : IDataObjectProvider
    {
        long GetCount(bool useMainDb);
        Task<long> GetCount(int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct);
        Task<long> GetCountOfAllMediaLinksLinkedToObject(int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct);
        Task<long> GetCountOfMediaLinksLinkedToMasterSource(int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct);
        /// <summary>Number of media linked to the citations (link table <paramref name="sourceLinkTableId"/>) of the master source.</summary>
        long GetNumberOfMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId);
        bool HasMediaIndirectlyLinkedToMasterSource(int masterSourceId, int sourceLinkTableId);
        /// <summary>Calls <paramref name="action"/> with (MediaFileID, LinkID, LinkTableID) of the matching links.</summary>
        void ProcessMediaLinks(Action<long, long, long> action, string filter, params object[] parameters);
        /// <summary>Calls <paramref name="action"/> with each distinct MediaFileID of the matching links.</summary>
        void ProcessUniqueMediaFileIDs(Action<long> action, string filter, params object[] parameters);

        Task<IUpdatableSortedDataProvider> GetSorted(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, MediaFileFilter filter, CancellationToken ct);
        Task<IUpdatableSortedDataProvider> GetSortedAllMediaLinksLinkedToObject(IEnumerable<SortDescriptor> sortDescriptors, int objectId, int linkTableId, bool distinct, MediaFileFilter filter, CancellationToken ct);
        Task<IUpdatableSortedDataProvider> GetSortedMediaLinksLinkedToMasterSource(IEnumerable<SortDescriptor> sortDescriptors, int masterSourceId, bool distinct, MediaFileFilter filter, CancellationToken ct);
        /// <summary>Links of one media file, sorted by the formatted name of the object each belongs to.</summary>
        Task<IIndexCustomDataProvider> GetSortedByOwnerStringRepresentation(int mediaFileId, PersonFormatInfo personFormatInfo, string personNameFormat,
            TemplatizedSourceFormatInfo sourceFormatInfo, RelationshipFormatInfo relationshipFormatInfo, TemplatizedCitationFormatInfo citationFormatInfo,
            bool useMainDb, CancellationToken ct);
    }
}
