/*
 * Adds image and tap detection and caption search to an updatable sorted list of media files. Each
 * of the two flags is answered by a regex row check on the file name and then cached until the
 * list reports a change. At that point both flags are reset before the base clears its position
 * cache. Every query turns a data-unavailable error into a neutral result when an exception
 * notifyee is present, and rethrows it otherwise.
 */
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    internal class DbSearchableMediaSortedList :
        UpdatableList<IDbMediaFile>,
        IDbUpdatableMediaSortedList
    {
        /// <summary>
        /// The same provider given to the base, held as the updatable interface for the regex and
        /// search calls.
        /// </summary>
        private readonly IUpdatableSortedDataProvider _mediaSortedDataProvider;
        /// <summary>
        /// Null means not yet computed; SortedListChanged sets both back to null.
        /// </summary>
        private bool? _hasImages = null;
        private bool? _hasTaps = null;

        public DbSearchableMediaSortedList(
            IUpdatableSortedDataProvider sortedDataProvider,
            IDbObjectProvider<IDbMediaFile> dbObjectProvider,
            IExceptionNotifyee exceptionNotifyee = null
        ) : base(sortedDataProvider, dbObjectProvider, exceptionNotifyee)
        {
            _mediaSortedDataProvider = sortedDataProvider;
        }

        /// <summary>
        /// Resets the cached flags together with the position cache, so a filter or update that
        /// removes the last image is seen on the next read.
        /// </summary>
        protected override void SortedListChanged()
        {
            _hasImages = null;
            _hasTaps = null;

            base.SortedListChanged();
        }


        public bool HasImages
        {
            get
            {
                if (!_hasImages.HasValue)
                {
                    try
                    {
                        _hasImages = _mediaSortedDataProvider.HasRowsByRegExp("FileName", ImageUtils.IsImageRegEx);
                    }
                    catch (DataIsNotAvailableException e)
                    {
                        if (!HandleException(e))
                        {
                            throw;
                        }
                        // The failure result is returned without being cached, so the next read
                        // asks the provider again.
                        return false;
                    }
                }
                return _hasImages.Value;
            }
        }

        public bool HasTaps
        {
            get
            {
                if (!_hasTaps.HasValue)
                {
                    try
                    {
                        _hasTaps = _mediaSortedDataProvider.HasRowsByRegExp("FileName", ImageUtils.IsTapRegEx);
                    }
                    catch (DataIsNotAvailableException e)
                    {
                        if (!HandleException(e))
                        {
                            throw;
                        }
                        return false;
                    }
                }
                return _hasTaps.Value;
            }
        }

        public int FindFirstIndex(string searchedText)
        {
            try
            {
                // Matches against the caption column, not the file name used by the flags. The
                // long index is cast to int, and -1 stands for a handled failure.
                return (int)(_mediaSortedDataProvider.FindFirstIndex("FileCaption", searchedText));
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        /// <summary>
        /// index is the position the search moves on from, passed unchanged to the provider;
        /// FindPrevIndex takes it the same way.
        /// </summary>
        public int FindNextIndex(string searchedText, int index)
        {
            try
            {
                return (int)_mediaSortedDataProvider.FindNextIndex("FileCaption", searchedText, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }

        public int FindPrevIndex(string searchedText, int index)
        {
            try
            {
                return (int)_mediaSortedDataProvider.FindPrevIndex("FileCaption", searchedText, index);
            }
            catch (DataIsNotAvailableException e)
            {
                if (!HandleException(e))
                {
                    throw;
                }
                return -1;
            }
        }
    }
}
