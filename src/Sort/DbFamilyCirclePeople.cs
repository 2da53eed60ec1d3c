/*
 * Presents one person's family circle as a sorted list of (id, name, age) tuples read through an
 * IFamilyCircleSortedProvider. The provider is passed to the base list and also kept here for the
 * circle-specific calls. Level and filter changes first call SortedListChanged and then forward to
 * the provider. A DataIsNotAvailableException is rethrown only when HandleException returns false.
 */
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.DataObjectProvider.Sorted;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers.Extended;
using VELBELIO.Shared.SortedList;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELBELIO.Data.NextDB.Sort
{
	internal class DbFamilyCirclePeople : SortedList<(long id, string name, int? age)>, IDbFamilyCirclePeople
	{
		private IFamilyCircleSortedProvider _sortedProvider = null;

		/// <summary>
		/// Each row's IDataObject becomes a tuple built from the ID, name and age fields. No id
		/// accessor is given, so AccessorsDbObjectProvider.GetCachedObjectByID always returns the
		/// default tuple.
		/// </summary>
		public DbFamilyCirclePeople(IFamilyCircleSortedProvider sortedProvider)
			: base(sortedProvider,
				new AccessorsDbObjectProvider<(long id, string name, int? age)>(
					(ido) => (id: ido.Fields[FamilyCircleFields.IDTitle].ToInt64(),
							name: ido.Fields[FamilyCircleFields.NameTitle] as string,
							age: ido.Fields[FamilyCircleFields.AgeTitle].FromDbToNInt32()),
					null))
		{
			_sortedProvider = sortedProvider;
		}

		public long PersonId => _sortedProvider.PersonId;
		public int FamilyCircleLevel => _sortedProvider.FamilyCircleLevel;
		public int MaxFamilyCircleLevel => _sortedProvider.MaxFamilyCircleLevel;
		public async Task SetFamilyCircleLevel(int level)
		{
			SortedListChanged();

			try
			{
				await _sortedProvider.SetFamilyCircleLevel(level);
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;
			}
		}

		/// <summary>
		/// Maps a sort order to the field it sorts on, with New sorting by ID; any other value
		/// gives null.
		/// </summary>
		public static SortDescriptor ToSortDescriptor(FamilyCircleSortOrder sortOrder, bool ascending)
		{
			SortDescriptor result = null;
			switch (sortOrder)
			{
				case FamilyCircleSortOrder.Name:
					result = new SortDescriptor(FamilyCircleFields.NameTitle, ascending);
					break;

				case FamilyCircleSortOrder.Age:
					result = new SortDescriptor(FamilyCircleFields.AgeTitle, ascending);
					break;

				case FamilyCircleSortOrder.New:
					result = new SortDescriptor(FamilyCircleFields.IDTitle, ascending);
					break;

				default:
					break;
			}

			return result;
		}

		public IList<int> GetFilteredIds()
		{
			return _sortedProvider.FilteredIds.Select((l) => (int)l).ToList();
		}

		public Task SetFilteredIds(IList<int> filteredIds, FilterMode filterMode = FilterMode.Residence, bool emptyIdsListResetsFilter = true)
		{
			SortedListChanged();

			try
			{
				// A null list stays null through the ?. operator; otherwise each int is widened to
				// long, e.g. [3, 7] becomes [3L, 7L].
				return _sortedProvider.SetFilteredIds(filteredIds?.Select(i => (long)i).ToList(), filterMode, emptyIdsListResetsFilter);
			}
			catch (DataIsNotAvailableException ex)
			{
				if (!HandleException(ex))
					throw;

				// A handled failure leaves no provider task, so an already completed task is
				// returned instead.
				return Task.CompletedTask;
			}
		}

		public FilterMode FilterMode => _sortedProvider.FilterMode;

		public void UpdatePersonInfo(long id, string name, int year)
		{
			_sortedProvider.UpdatePersonInfo(id, name, year);
		}

		public Task<List<long>> FindAllNamesStartsWith(string beginString)
		{
			// Builds the pattern by appending %, e.g. "Ann" becomes "Ann%"; FindAllNamesContains
			// puts % on both sides, giving "%Ann%".
			return _sortedProvider.FindAllIdx(FamilyCircleFields.NameTitle, $"{beginString}%");
		}
		public Task<List<long>> FindAllNamesContains(string namePart)
		{
			return _sortedProvider.FindAllIdx(FamilyCircleFields.NameTitle, $"%{namePart}%");
		}
	}
}
