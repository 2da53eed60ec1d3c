using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>Further person queries, offered by person providers that support them.</summary>
    public interface IPersonProviderExtended
    {
        Task<IFamilyCircleSortedProvider> GetFamilyCirclePeople(long personId, int familyCircleLevel, SortDescriptor sortDescriptor);
        /// <summary>(ID, FamilyName) of all people, ordered by sex in <paramref name="customSexOrder"/>, then by the descriptors.</summary>
        IList<Tuple<long, string>> GetSortedListIDAndFamNamesByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors);
        IList<(long item1, string item2, string item3, string item4)> GetSortedListIDFamNamesAndSexByCustomSexOrder(IList<string> customSexOrder, SortDescriptor[] additionalSortDescriptors);
    }
}
