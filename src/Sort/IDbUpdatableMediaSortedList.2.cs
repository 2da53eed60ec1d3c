using VELBELIO.Data.DB;
using VELBELIO.Shared.SortedList;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Updatable sorted list of media files; HasImages reports whether any file in it is a photo.
    /// </summary>
    public interface IDbUpdatableMediaSortedList : IUpdatableSortedList<IDbMediaFile>
    {
        /// <summary>
        /// Проверяет наличие фотографий объектов.
        /// </summary>
        bool HasImages { get; }
    }
}
