using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Builds person ID and family name pairs, sorted first by the given sex order.
    /// </summary>
    public interface IExtendedDbPersonManager
    {
        /// <summary>
        /// Позволяет получить отсортированный список с ID - Персоны : Фамилия.
        /// </summary>
        /// <param name="customSexOrder">Лист с асортировкой.</param>
        /// <param name="additinalSortOrder">Последовательность доп. сортировок.</param>
        IList<Tuple<int, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, params Tuple<PersonSortOrder, bool, PersonFormatInfo>[] additinalSortOrder);
    }
}
