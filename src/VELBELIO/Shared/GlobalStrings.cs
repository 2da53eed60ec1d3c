/*
 * Holds fixed English user-facing texts as static get-only properties, each returning a constant
 * literal. There is no culture lookup, so every access gives the same string whatever the current
 * culture is.
 */
namespace VELBELIO.Shared
{
    /// <summary>
    /// User-facing texts (English).
    /// </summary>
    public static class GlobalStrings
    {
        /// <summary>
        /// Titles and progress texts for rolling back changes, including the redo and undo of that
        /// roll-back itself.
        /// </summary>
        public static string UnrollCommandTitle => "Roll back changes";
        public static string UnrollingChanges => "Rolling back changes...";
        public static string RedoingRollBackChanges => "Redoing the roll back of changes...";
        public static string UndoingRollBackChanges => "Undoing the roll back of changes...";

        /// <summary>
        /// Include and exclude labels, in a plain form and in a form naming a person.
        /// </summary>
        public static string Include => "Include";
        public static string Exclude => "Exclude";
        public static string IncludePerson => "Include person";
        public static string ExcludePerson => "Exclude person";
        public static string AllPersons => "All people";
        /// <summary>
        /// Lowercase word for a deleted item, distinct from the parenthesised placeholder that
        /// stands in for a deleted person's name.
        /// </summary>
        public static string Deleted => "deleted";
        public static string DeletedPersonName => "(deleted person)";
        public static string AncestorsOf => "Ancestors of";
        public static string DescendantsOf => "Descendants of";
        /// <summary>
        /// Labels for being inside or outside a filter.
        /// </summary>
        public static string InDFilter => "In filter";
        public static string OutDFilter => "Not in filter";
        /// <summary>{0}: filter name, {1}: number of people.</summary>
        public static string OldFilterItemTemplate => "{0} ({1} people)";
        /// <summary>
        /// Text for a filter without a name. The template above is a composite format string, so
        /// passing "Family" and 12 gives "Family (12 people)".
        /// </summary>
        public static string OldFilterItemUndefinedText => "Unnamed filter";
        public static string StickyNotes => "Sticky notes";

        /// <summary>
        /// Lowercase comparison phrases for people-filter criteria, covering equality, dates, text
        /// containment, blankness, existence and numeric comparison.
        /// </summary>
        public static string PeopleFilter_Criteria_Equal => "equals";
        public static string PeopleFilter_Criteria_NotEqual => "does not equal";
        public static string PeopleFilter_Criteria_Before => "before";
        public static string PeopleFilter_Criteria_After => "after";
        public static string PeopleFilter_Criteria_Contains => "contains";
        public static string PeopleFilter_Criteria_DoesNotContain => "does not contain";
        public static string PeopleFilter_Criteria_Blank => "is blank";
        public static string PeopleFilter_Criteria_NotBlank => "is not blank";
        public static string PeopleFilter_Criteria_Exists => "exists";
        public static string PeopleFilter_Criteria_DoesNotExists => "does not exist";
        public static string PeopleFilter_Criteria_GreaterThan => "greater than";
        public static string PeopleFilter_Criteria_LessThan => "less than";

        /// <summary>
        /// Labels of grouped fields and derived values listed for the people filter, such as all
        /// dates or the number of spouses.
        /// </summary>
        public static string PeopleFilter_OtherList_AllFields => "All fields";
        public static string PeopleFilter_OtherList_AnyFact => "Any fact";
        public static string PeopleFilter_OtherList_AllDates => "All dates";
        public static string PeopleFilter_OtherList_AllDesc => "All descriptions";
        public static string PeopleFilter_OtherList_AllPlaces => "All places";
        public static string PeopleFilter_OtherList_AllNote => "All notes";
        public static string PeopleFilter_OtherList_Media => "Media";
        public static string PeopleFilter_OtherList_MediaInfo => "Media information";
        public static string PeopleFilter_OtherList_MediaNote => "Media notes";
        public static string PeopleFilter_OtherList_SourceInfo => "Source information";
        public static string PeopleFilter_OtherList_SourceNote => "Source citation notes";
        public static string PeopleFilter_OtherList_SpouseCount => "Number of spouses";
        public static string PeopleFilter_OtherList_ChildRelNature => "Child relationship type";
        public static string PeopleFilter_OtherList_RelStatus => "Relationship status";
        public static string PeopleFilter_OtherList_UnionRelNature => "Relationship type";
    }
}
