/*
 * Assigns each filter condition a stored number and folds several spellings onto one number, so
 * conditions are told apart by number, not by name. Because aliases share a value, turning a value
 * back into text may give any of its spellings, so code should compare values, not names.
 */
namespace TaldaTor.Shared
{
    /// <summary>
    /// Condition of a filter; the number is stored in filter JSON ("Conditions"). Spellings
    /// used by different parts of the code for the same condition share one value.
    /// </summary>
    public enum FilterCriteria
    {
        /// <summary>
        /// Equal is 0, so default(FilterCriteria) and a property that was never set both read as
        /// Equal.
        /// </summary>
        Equal = 0,
        Equals = Equal,
        IsEqualTo = Equal,
        IsExact = Equal,
        Exactly = Equal,
        Is = Equal,

        NotEqual = 1,
        NotEquals = NotEqual,
        NotEqualTo = NotEqual,
        IsNotEqualTo = NotEqual,
        DoesNotEqual = NotEqual,
        IsNotExact = NotEqual,
        IsNot = NotEqual,

        Before = 2,
        IsBefore = Before,

        After = 3,
        IsAfter = After,

        Contains = 4,
        Contain = Contains,

        DoesNotContain = 5,
        NotContains = DoesNotContain,
        Not_Contains = DoesNotContain,
        DontContain = DoesNotContain,

        /// <summary>
        /// All seven Blank spellings are one constant, so a switch cannot list two of them as
        /// separate cases; the compiler rejects duplicate case labels.
        /// </summary>
        Blank = 6,
        IsEmpty = Blank,
        Missing = Blank,
        MissingField = Blank,
        EmptyOrIsNull = Blank,
        NoDate = Blank,
        Unknown = Blank,

        NotBlank = 7,
        IsNotEmpty = NotBlank,
        NotMissing = NotBlank,
        NotMissingField = NotBlank,
        NotEmptyAndNotNull = NotBlank,
        HasDate = NotBlank,
        Known = NotBlank,

        Exists = 8,
        Exist = Exists,

        DoesNotExist = 9,
        Not_Exist = DoesNotExist,

        GreaterThan = 10,
        IsGreaterThan = GreaterThan,

        LessThan = 11,
        IsLessThan = LessThan,

        EmptyBlanks = 12,
        NotEmptyBlanks = 13,
        EmptyNull = 14,
        NotEmptyNull = 15,

        BeginsWith = 16,
        StartsWith = BeginsWith,
        WordBeginsWith = 17,

        Any = 18,
        Not = 19,
        Type = 20,
        Both = 21,
        And = 22,
        Or = 23,
        Its = 24,
        Self = 25,
        Others = 26,

        RelationshipCount = 27,
        AdoptedRelationshipCount = 28,

        StickyNotePersons = 29,
        StickyNotePersonsExc = 30,

        CITATION_NOTES_IS_NONE = 31,
        CITATION_NOTES_IS_NOT_NONE = 32,
        CITATION_NOTES_NONE_OF = 33,
        CITATION_NOTES_ALL_OF = 34,

        SPOUSE_COUNT_IS = 35,
        SPOUSE_COUNT_IS_NOT = 36,
        SPOUSE_COUNT_IS_LESS_THAN = 37,
        /// <summary>
        /// Numbers run from 0 to 38 with no gaps, so a stored number outside that range names no
        /// member, yet it still casts to this enum without error.
        /// </summary>
        SPOUSE_COUNT_IS_GREATER_THAN = 38
    }
}
