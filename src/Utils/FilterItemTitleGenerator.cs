/*
 * Builds the parts of a display title for one filter item, described by a dynamic JSON object
 * whose Type field selects the filter kind. GenerateTitlePartsSequence reads Type, sets up a
 * person-name lookup and a fact-type-label lookup over the data service, and passes control to one
 * Generate method per kind. Each Generate method turns GlobalStrings texts into parts through the
 * caller's resultFactory, so the caller decides what T is. Parts come out in reading order,
 * starting with an include or exclude word. Failures are swallowed: a whole title becomes null, or
 * a single optional part is left out.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB.SQLite;
using VELBELIO.Shared;
using VELBELIO.Shared.Converters;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace VELBELIO.Data.NextDB.Utils
{
    /// <summary>
    /// Holds no fields, so its methods depend only on their arguments and can be called in any
    /// order.
    /// </summary>
    public static class FilterItemTitleGenerator
    {
        /// <summary>
        /// Returns null instead of a sequence when Type matches no case or when reading Type
        /// throws, so callers must check for null. The lookups below are only lambdas here, and the
        /// data service is queried only when a Generate method invokes them. itemID and oldItemId
        /// reach only the old many-persons filter.
        /// </summary>
        public static IEnumerable<T> GenerateTitlePartsSequence<T>(IDataService dataService, dynamic json, bool isInclude, int itemID, int oldItemId, Func<string, T> resultFactory)
        {
            try
            {
                // Reads the person from json.PersonID and yields null when the lookup gives null,
                // which the callers replace with a deleted-person text.
                Func<int, string?> getPersonNameById = personId =>
                {
                    var person = dataService.People.Get((int)json.PersonID);
                    return person?.Name.ToString();
                };
                // Casts the int to FactTypeID to fetch the label. An exception here is caught
                // inside GenerateAllFilter, which then leaves out only the label part.
                Func<int, string> factTypeLabelProvider = factTypeId => dataService.FactTypes.Get((FactTypeID)factTypeId).Label;

                // The value is unboxed as int first, then converted to the enum. A value not
                // listed below falls out of the switch to the null return.
                switch ((FilterType)(int)json.Type)
                {
                    case FilterType.FilterPerson:
                        return GenerateInclude(getPersonNameById, json, isInclude, resultFactory);
                    case FilterType.FilterAllPersons:
                        return GenerateIncludeAll(isInclude, resultFactory);
                    case FilterType.FilterAncestors:
                        return GenerateAncestors(getPersonNameById, json, resultFactory);
                    case FilterType.FilterDescendants:
                        return GenerateDescendants(getPersonNameById, json, resultFactory);
                    case FilterType.FilterByAllFacts:
                        return GenerateAllFilter(factTypeLabelProvider, json, isInclude, resultFactory);
                    // Vital facts produce exactly the same parts as all facts, because
                    // GenerateVitalFilter delegates to GenerateAllFilter.
                    case FilterType.FilterByVitalFacts:
                        return GenerateVitalFilter(factTypeLabelProvider, json, isInclude, resultFactory);
                    case FilterType.FilterByManyPersonsOldVersionFilterType:
                        return GenerateManyPersonsOldVersionFilter(dataService, json, isInclude, itemID, oldItemId, resultFactory);
                    // All these kinds share one layout: the include word, the kind's name from
                    // GetFilterName, the condition, then the raw value.
                    case FilterType.FilterByAnyFact:
                    case FilterType.FilterByAnyFactDate:
                    case FilterType.FilterByAnyFactPlacesDescriptions:
                    case FilterType.FilterByAnyFactPlaces:
                    case FilterType.FilterByAnyFactDescriptions:
                    case FilterType.FilterByAnyPeopleFactNotes:
                    case FilterType.FilterByMedia:
                    case FilterType.FilterByMediaInformation:
                    case FilterType.FilterByMediaNotes:
                    case FilterType.FilterBySourceInformation:
                    case FilterType.FilterBySourceCitationNotes:
                    case FilterType.FilterBySpouseCount:
                    case FilterType.FilterByChildRelationshipTypes:
                    case FilterType.FilterByUnionRelationshipStatus:
                    case FilterType.FilterByUnionRelationshipType:
                    case FilterType.FilterByStickyNotes:
                        return GenerateOtherFilter(json, isInclude, resultFactory);
                }
            }
            catch
            {
            }
            // Reached on an unmatched type or on an exception thrown before a Generate method
            // returned.
            return null!;
        }

        /// <summary>
        /// Produces two parts, for example [IncludePerson, name] when isInclude is true. A person
        /// the lookup cannot find gives "(" + Deleted + ")" as the second part. Any exception,
        /// including one from resultFactory, yields null.
        /// </summary>
        public static IEnumerable<T>? GenerateInclude<T>(Func<int, string?> getPersonNameById, dynamic json, bool isInclude, Func<string, T> resultFactory)
        {
            try
            {
                var p1 = resultFactory(isInclude ? GlobalStrings.IncludePerson : GlobalStrings.ExcludePerson);
                var p2 = resultFactory(getPersonNameById((int)json.PersonID) ?? ("(" + GlobalStrings.Deleted + ")"));
                return new[]{p1, p2 };
            }
            catch
            {

                return null;
            }

        }
        /// <summary>
        /// Reads no JSON and returns two parts: Include or Exclude, followed by AllPersons.
        /// </summary>
        public static IEnumerable<T>? GenerateIncludeAll<T>(bool isInclude, Func<string, T> resultFactory)
        {
            try
            {
                var p1 = resultFactory(isInclude ? GlobalStrings.Include : GlobalStrings.Exclude);
                var p2 = resultFactory(GlobalStrings.AllPersons);
                return new T[]{ p1, p2 };
            }
            catch
            {

                return null;
            }
        }

        public static IEnumerable<T>? GenerateManyPersonsOldVersionFilter<T>(IDataService dataService, dynamic json, bool isInclude, int itemID, int oldItemId, Func<string, T> resultFactory)
        {
            try
            {
                var p1 = resultFactory(isInclude ? GlobalStrings.InDFilter : GlobalStrings.OutDFilter);
                // A positive itemID wins; otherwise oldItemId is used, so itemID 0 with oldItemId
                // 17 counts the persons of list 17.
                var personsCount = dataService.GetPersonsCountInFilterItemList(itemID > 0 ? itemID : oldItemId);  //itemid может не прочитаться из-за того что фильтр появился только в новых версиях, там где фильтра нет итемид = 0
                // A null Name falls back to the undefined-filter text. The name and the count are
                // then passed as the first and second format arguments of OldFilterItemTemplate.
                var name = json.Name ?? GlobalStrings.OldFilterItemUndefinedText;
                var p2 = resultFactory(string.Format(GlobalStrings.OldFilterItemTemplate, name, personsCount));
                return new T[]{ p1, p2};
            }
            catch
            {

                return null;
            }
        }

        /// <summary>
        /// Same shape as GenerateInclude, but with a fixed AncestorsOf lead and DeletedPersonName
        /// for a person the lookup cannot find.
        /// </summary>
        public static IEnumerable<T>? GenerateAncestors<T>(Func<int, string?> getPersonNameById, dynamic json, Func<string, T> resultFactory)
        {
            try
            {
                var p1 = resultFactory(GlobalStrings.AncestorsOf);
                var p2 = resultFactory(getPersonNameById((int)json.PersonID) ?? GlobalStrings.DeletedPersonName);
                return new[] { p1, p2 };
            }
            catch
            {

                return null;
            }

        }

        /// <summary>
        /// Mirrors GenerateAncestors, with DescendantsOf as the lead part.
        /// </summary>
        public static IEnumerable<T>? GenerateDescendants<T>(Func<int, string> getPersonNameById, dynamic json, Func<string, T> resultFactory)
        {

            try
            {
                var p1 = resultFactory(GlobalStrings.DescendantsOf);
                var p2 = resultFactory(getPersonNameById((int)json.PersonID) ?? GlobalStrings.DeletedPersonName);
                return new[] { p1, p2 };

            }
            catch
            {

                return null;
            }

        }

        public static IEnumerable<T> GenerateVitalFilter<T>(Func<int, string> getFactTypeLabel, dynamic json, bool isInclude, Func<string, T> resultFactory)
        {
            return GenerateAllFilter(getFactTypeLabel, json, isInclude, resultFactory);
        }

        /// <summary>
        /// Always starts with the include or exclude part. The label, condition and value parts are
        /// each added in their own try, so one failing step drops only that part. For example, if
        /// Conditions cannot be cast to FilterCriteria, the result is [InDFilter, label + " ",
        /// value]. Null comes back only when FactType cannot be read or the first part fails.
        /// </summary>
        public static IEnumerable<T>? GenerateAllFilter<T>(Func<int, string> getFactTypeLabel, dynamic json, bool isInclude, Func<string, T> resultFactory)
        {
            try
            {
                // Read before anything else, so a FactType that cannot be read aborts the whole
                // title with null.
                var factTypeId = (int)json.FactType;
                var result = new List<T>();
                var p1 = resultFactory(isInclude ? GlobalStrings.InDFilter : GlobalStrings.OutDFilter);
                result.Add(p1);
                try
                {
                    // The trailing space on the label and condition parts keeps them apart from
                    // the next part when the parts are concatenated.
                    var factTypeLabel = resultFactory(getFactTypeLabel(factTypeId) + " ");
                    result.Add(factTypeLabel);
                }
                catch { }

                try
                {
                    // The condition's localized text is lowercased with the current culture and
                    // followed by a space.
                    var typeValue = resultFactory(((FilterCriteria)json.Conditions).ToLocString().ToLower() + " ");
                    result.Add(typeValue);
                }
                catch { }
                try
                {
                    // The value is formatted according to the fact type read above.
                    var value = resultFactory(FilterValueToString(factTypeId, json.Value));
                    result.Add(value);
                }
                catch { }
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A fact type id of 48 casts the value to Sex and formats it with SexFormatInfo. Every
        /// other id uses the value's own ToString, so a null value throws, and GenerateAllFilter
        /// then drops the value part.
        /// </summary>
        static string FilterValueToString(int factTypeId, dynamic value)
        {
            if (factTypeId == 48)
            {
                var sex = (Sex)value;
                return SexFormatInfo.Format(sex);
            }
            else
                return value.ToString();

        }

        /// <summary>
        /// Gives the display name of a filter kind. The person, all-persons, ancestor, descendant,
        /// vital-fact and old many-persons kinds return an empty string, as does any unlisted kind.
        /// The description and place-description kinds both map to the AllDesc text.
        /// </summary>
        static string GetFilterName(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.FilterPerson:
                    return string.Empty;
                case FilterType.FilterAllPersons:
                    return string.Empty;
                case FilterType.FilterAncestors:
                    return string.Empty;
                case FilterType.FilterDescendants:
                    return string.Empty;
                case FilterType.FilterByVitalFacts:
                    return string.Empty;
                case FilterType.FilterByAllFacts:
                    return GlobalStrings.PeopleFilter_OtherList_AllFields;
                case FilterType.FilterByAnyFact:
                    return GlobalStrings.PeopleFilter_OtherList_AnyFact;
                case FilterType.FilterByAnyFactDate:
                    return GlobalStrings.PeopleFilter_OtherList_AllDates;
                case FilterType.FilterByAnyFactPlacesDescriptions:  
                    return GlobalStrings.PeopleFilter_OtherList_AllDesc;
                case FilterType.FilterByAnyFactPlaces:
                    return GlobalStrings.PeopleFilter_OtherList_AllPlaces;
                case FilterType.FilterByAnyFactDescriptions:
                    return GlobalStrings.PeopleFilter_OtherList_AllDesc;
                case FilterType.FilterByAnyPeopleFactNotes:
                    return GlobalStrings.PeopleFilter_OtherList_AllNote;
                case FilterType.FilterByMedia:
                    return GlobalStrings.PeopleFilter_OtherList_Media;
                case FilterType.FilterByMediaInformation:
                    return GlobalStrings.PeopleFilter_OtherList_MediaInfo;
                case FilterType.FilterByMediaNotes:
                    return GlobalStrings.PeopleFilter_OtherList_MediaNote;
                case FilterType.FilterBySourceInformation:
                    return GlobalStrings.PeopleFilter_OtherList_SourceInfo;
                case FilterType.FilterBySourceCitationNotes:
                    return GlobalStrings.PeopleFilter_OtherList_SourceNote;
                case FilterType.FilterBySpouseCount:
                    return GlobalStrings.PeopleFilter_OtherList_SpouseCount;
                case FilterType.FilterByChildRelationshipTypes:
                    return GlobalStrings.PeopleFilter_OtherList_ChildRelNature;
                case FilterType.FilterByUnionRelationshipStatus:
                    return GlobalStrings.PeopleFilter_OtherList_RelStatus;
                case FilterType.FilterByUnionRelationshipType:
                    return GlobalStrings.PeopleFilter_OtherList_UnionRelNature;
                case FilterType.FilterByStickyNotes:
                    return GlobalStrings.StickyNotes;
                case FilterType.FilterByManyPersonsOldVersionFilterType:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Unlike GenerateAllFilter, this method has no outer try, so an exception from the first
        /// resultFactory call escapes to the caller; GenerateTitlePartsSequence catches it and
        /// returns null. An empty name from GetFilterName still adds a part holding only a space.
        /// </summary>
        public static IEnumerable<T>? GenerateOtherFilter<T>(dynamic json, bool isInclude, Func<string, T> resultFactory)
        {
            var result = new List<T>();
            var p1 = resultFactory(isInclude ? GlobalStrings.InDFilter : GlobalStrings.OutDFilter);
            result.Add(p1);
            try
            {
                var filterType = (FilterType)(int)json.Type;
                var filterName = resultFactory(GetFilterName(filterType) + " ");
                result.Add(filterName);
            }
            catch { }

            try
            {
                var typeValue = resultFactory(((FilterCriteria)json.Conditions).ToLocString().ToLower() + " ");
                result.Add(typeValue);
            }
            catch { }
            try
            {
                // The value is shown with its plain ToString and no fact-type formatting. A null
                // Value throws here, and only the value part is dropped.
                var value = resultFactory(json.Value.ToString());
                result.Add(value);
            }
            catch { }

            return result;
        }
    }
}
