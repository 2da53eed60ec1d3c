namespace VELBELIO.Shared
{
    /// <summary>
    /// The setting for how many macro commands the change log keeps.
    /// </summary>
    public static class ChangeMacroCommandCount
    {
        public const int DefaultMaxCount = 1000;

        /// <summary>
        /// A positive integer, or DefaultMaxCount for null, bad or non-positive text.
        /// </summary>
        public static int ParseChangeMacroCommandMaxCount(string value)
        {
            return int.TryParse(value, out var count) && count > 0 ? count : DefaultMaxCount;
        }
    }
}
