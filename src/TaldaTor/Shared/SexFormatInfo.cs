/*
 * Maps a Sex value to its English display word; any value other than Male or Female, undefined
 * numbers included, reads "Unknown".
 */
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared
{
    /// <summary>Display names of Sex values.</summary>
    public class SexFormatInfo : FormatInfo
    {
        public static string Format(Sex sex)
        {
            switch (sex)
            {
                case Sex.Male: return "Male";
                case Sex.Female: return "Female";
                default: return "Unknown";
            }
        }
    }
}
