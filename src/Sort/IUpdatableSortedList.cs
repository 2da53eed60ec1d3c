using System.Collections.Generic;
using System.Threading.Tasks;
using VELBELIO.Shared.SortedList;


namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Sorted list that can be refreshed as a whole or one record at a time, and filtered by a set
    /// of IDs.
    /// </summary>
    public interface IUpdatableSortedList<T> : ISortedList<T>
    {
        /// <summary>
        /// Обновляет данные объекта.
        /// </summary>
        Task Update();

        /// <summary>
        /// Обновляет данные по определенной записи. 
        /// </summary>
        /// <param name="recordID">ID записи.</param>
        void UpdateRecord(long recordID);

        /// <summary>
        /// Достает текущий список отфильтрованных ID.
        /// </summary>
        IList<int> GetFilteredIds();

        /// <summary>
        /// Устанавливает список фильтрованных ID, по которым будет производиться фильтрация.
        /// В зависимости от параметра filterMode, фильтрация происходит как по айдишникам из данного списка,
        /// так и по айдишникам которые не попали в список. 
        /// </summary>
        /// <param name="filteredIds">Список id записей.</param>
        /// <param name="filterMode">Использование значения FilterMode.IncludeFilteredIds приводит к тому, что список включает в себя только id из filteredIds.
        /// Значение FilterMode.ExcludeFilteredIds включает в список все id кроме этих. 
        /// </param>
        Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode = FilterMode.IncludeFilteredIds);

        /// <summary>
        /// Режим фильтрации по списку айдишников.
        /// </summary>
        FilterMode FilterMode { get; }
    }
}
