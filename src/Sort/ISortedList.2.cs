using System;
using System.Collections.Generic;
using VELBELIO.Shared;


namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// Read-only, index-based view of sorted objects; out-of-range indexes return -1 or null
    /// instead of throwing.
    /// </summary>
    public interface ISortedList<T> : IDisposable
    {
        /// <summary>
        /// Позволяет получить Id объекта.
        /// </summary>
        /// <param name="index">Индекс объекта.</param>
        /// <returns>Id объекта (-1 в случае выхода индекса за пределы возможного).</returns>
        int GetObjectIdByIndex(int index);

        /// <summary>
        /// Проверка наличия объекта по его Id.
        /// </summary>
        /// <param name="itemId">Id объекта.</param>
        /// <returns>Наличие объекта.</returns>
        bool Contains(int itemId);

        /// <summary>
        /// Поиск индекса объекта по его Id.
        /// </summary>
        /// <param name="itemId">Id объекта.</param>
        /// <returns>Индекс объекта или -1, если объекта нет.</returns>
        int IndexOf(int itemId);

        /// <summary>
        /// Размер списка.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Доступ к объекту.
        /// </summary>
        /// <param name="index">Индекс объекта.</param>
        /// <returns>Объект (null в случае выхода индекса за пределы возможного).</returns>
        T this[int index] { get; }

        /// <summary>
        /// Проверка освобождения объекта.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Возвращает список отсортированных ID для данного списка. 
        /// </summary>
        /// <returns>возвращает список ID для данного списка.</returns>
        IList<int> GetOrderedIDs();
    }
}
