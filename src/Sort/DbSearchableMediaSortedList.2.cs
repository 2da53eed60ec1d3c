using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Searchable sorted list for media over IDbMediaFile list
    /// </summary>
    internal class DbSearchableMediaSortedList : UpdatableList<IDbMediaFile>, IDbUpdatableMediaSortedList
    {
        readonly IUpdatableSortedDataProvider _mediaSortedDataProvider;
        /// <summary>
        /// Computed on first read and never reset, so a later Update or filter change does not
        /// refresh it.
        /// </summary>
        bool? _hasImages = null;

        #region IDbMediaSortedList Members

        /// <summary>
        /// By the biggest probability the media has any images
        /// The property uses regexp to find out if list contains files with image extensions
        /// </summary>
        public bool HasImages
        {
            get
            {
                if (!_hasImages.HasValue)
                {
                    _hasImages = _mediaSortedDataProvider.FindFirstIndexRegexp("FileName", ImageUtils.IsImageRegEx) >= 0;
                }
                return _hasImages.Value;
            }
        }
        #endregion

        public DbSearchableMediaSortedList(IUpdatableSortedDataProvider sortedDataProvider, IDbObjectProvider<IDbMediaFile> dbObjectProvider)
            : base(sortedDataProvider, dbObjectProvider)
        {
            _mediaSortedDataProvider = sortedDataProvider;
        }
    }

}
