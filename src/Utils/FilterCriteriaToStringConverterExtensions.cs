/*
 * Maps each FilterCriteria value to its localized text, taking one GlobalStrings property per
 * case.
 */
using VELBELIO.Shared;
using TaldaTor.Shared;

namespace VELBELIO.Data.NextDB.Utils
{
  /// <summary>
  /// Converts FilterCriteria enum values to localized strings.
  /// </summary>
  public static class FilterCriteriaToStringConverterExtensions
  {

    #region Public

    /// <summary>
    /// Extension method, called as criteria.ToLocString(). The text is read from the property on
    /// every call and returned directly.
    /// </summary>
    public static string ToLocString(this FilterCriteria criteria)
    {
      switch (criteria)
      {
        case FilterCriteria.Equal: return GlobalStrings.PeopleFilter_Criteria_Equal;
        case FilterCriteria.NotEqual: return GlobalStrings.PeopleFilter_Criteria_NotEqual;
        case FilterCriteria.Before: return GlobalStrings.PeopleFilter_Criteria_Before;
        case FilterCriteria.After: return GlobalStrings.PeopleFilter_Criteria_After;
        case FilterCriteria.Contains: return GlobalStrings.PeopleFilter_Criteria_Contains;
        case FilterCriteria.DoesNotContain: return GlobalStrings.PeopleFilter_Criteria_DoesNotContain;
        case FilterCriteria.Blank: return GlobalStrings.PeopleFilter_Criteria_Blank;
        case FilterCriteria.NotBlank: return GlobalStrings.PeopleFilter_Criteria_NotBlank;
        case FilterCriteria.Exists: return GlobalStrings.PeopleFilter_Criteria_Exists;
        case FilterCriteria.DoesNotExist: return GlobalStrings.PeopleFilter_Criteria_DoesNotExists;
        case FilterCriteria.GreaterThan: return GlobalStrings.PeopleFilter_Criteria_GreaterThan;
        case FilterCriteria.LessThan: return GlobalStrings.PeopleFilter_Criteria_LessThan;
        // Any value without a case, including an integer cast to the enum that names no member,
        // throws ArgumentOutOfRangeException. A new FilterCriteria member therefore needs a case
        // here before it can be shown.
        default:
          throw new System.ArgumentOutOfRangeException("criteria");
      }
    }

    #endregion

  }
}
