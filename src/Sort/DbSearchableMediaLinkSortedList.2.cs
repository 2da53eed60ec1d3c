using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for media links over IDbMediaLink objects set
    /// </summary>
    internal class DbSearchableMediaLinkSortedList : UpdatableList<IDbMediaLink>, IDbUpdatableMediaLinkSortedList
    {
        /// <summary>
        /// Kept as the updatable type so FindFirstIndexRegexp is reachable without a cast.
        /// </summary>
        readonly IUpdatableSortedDataProvider _sortedDataProvider;

        public DbSearchableMediaLinkSortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbMediaLink> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
            _sortedDataProvider = sortedDataProvider;
        }

        #region IDbMediaLinkSortedList Members

        /// <summary>
        /// By the biggest probability the media link has any images
        /// The property uses regexp to find out if list contains files with image extensions
        /// </summary>
        public bool HasImages
        {
            get 
            {
                // Not cached, so every read runs a fresh regex search over file names.
                return _sortedDataProvider.FindFirstIndexRegexp("FileName", ImageUtils.IsImageRegEx) >= 0;
            }
        }

        #endregion
    }

}
