using VELBELIO.Shared.SortedList;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Updatable sorted list of media links; HasImages reports whether any linked object has a
    /// photo.
    /// </summary>
    public interface IDbUpdatableMediaLinkSortedList: IUpdatableSortedList<IDbMediaLink>
    {
        /// <summary>
        /// Проверяет наличие фотографий объектов.
        /// </summary>
        bool HasImages { get; }
    }
}
