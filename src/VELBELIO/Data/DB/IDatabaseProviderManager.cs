/*
 * Hands out the data access of one open tree file: the SyncManager property plus one Get method
 * per table or feature, each returning its own provider interface. Callers pick the provider for
 * the records they touch and work through it. The interface sets no rule on whether repeated calls
 * give the same instance, so callers should not rely on either.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjectProvider.Journal;
using VELBELIO.Data.DF.Sync;

namespace VELBELIO.Data.DB
{
    /// <summary>Gives the per-table providers of one open tree file (IVelbelioFileDatabase.IDatabaseManager()).</summary>
    public interface IDatabaseProviderManager
    {
        /// <summary>
        /// A property rather than a Get method, unlike every provider below it.
        /// </summary>
        SyncManager SyncManager { get; }

        IPersonProvider GetPersonProvider();
        IFactProvider GetFactProvider();
        IFactTypeProvider GetFactTypeProvider();
        IRelationshipProvider GetRelationshipProvider();
        IChildProvider GetChildProvider();
        IPlaceProvider GetPlaceProvider();
        ICategoryProvider GetCategoryProvider();
        ICategoryLinkProvider GetCategoryLinkProvider();
        IMasterSourceProvider GetMasterSourceProvider();
        ISourceProvider GetSourceProvider();
        ISourceLinkProvider GetSourceLinkProvider();
        IRepositoryProvider GetRepositoryProvider();
        /// <summary>
        /// Media files and their originals have separate providers, and MediaLink a third.
        /// </summary>
        IMediaFileProvider GetMediaFileProvider();
        IMediaFileOriginalProvider GetMediaFileOriginalProvider();
        IMediaLinkProvider GetMediaLinkProvider();
        ITaskProvider GetTaskProvider();
        IWebLinkProvider GetWebLinkProvider();
        IPublicationProvider GetPublicationProvider();
        INoteProvider GetNoteProvider();
        /// <summary>May return null; then no settings manager is made.</summary>
        ISettingsProvider GetSettingsProvider();
        IHistoryListProvider GetHistoryListProvider();
        IDeletedProvider GetDeletedProvider();
        IPersonExternalProvider GetPersonExternalProvider();
        IDynamicFilterProvider GetDynamicFilterProvider();
        IDynamicFilterItemProvider GetDynamicFilterItemProvider();
        /// <summary>
        /// Both hint getters return the same ISearcheServiceHint type; only the method name tells
        /// the two apart.
        /// </summary>
        ISearcheServiceHint GetFamilySearchHintProvider();
        ISearcheServiceHint GetFindMyPastHintProvider();
        IUndoProvider GetUndoProvider();
        /// <summary>
        /// Two journal getters with different interfaces; they are not interchangeable.
        /// </summary>
        IJournalProvider GetJournalProvider();
        ITreeVaultJournalProvider GetTreeVaultJournalProvider();
        /// <summary>
        /// Single change commands and macro commands come from separate providers.
        /// </summary>
        IChangeCommandProvider GetChangeCommandProvider();
        IChangeMacroCommandProvider GetChangeMacroCommandProvider();
        IStickyNoteProvider GetStickyNoteProvider();
        IContactProvider GetContactProvider();
        IContactDetailProvider GetContactDetailProvider();
        IAWNodeProvider GetAWNodeProvider();
        IAWNodeMediaProvider GetAWNodeMediaProvider();
        IPersonGroupProvider GetPersonGroupProvider();
        IWatermarkProvider GetWatermarkProvider();
        IDnaMatchProvider GetDnaMatchProvider();
    }
}
