using System.Collections.Generic;
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared
{
    /// <summary>
    /// A person's name and the text of a name fact: "Given /Surname/ Suffix" (each part
    /// optional; the slashes are always written). Text without slashes reads its last word as
    /// the surname and the rest as given names.
    /// </summary>
    public class PersonName : IPersonName
    {
        public PersonName(string givenName, string familyName, string nameSuffix)
        {
            GivenName = Clean(givenName);
            FamilyName = Clean(familyName);
            NameSuffix = Clean(nameSuffix);
        }

        public string GivenName { get; }

        public string FamilyName { get; }

        public string NameSuffix { get; }

        /// <summary>"Given Surname Suffix".</summary>
        public string FullName => Join(" ", GivenName, FamilyName, NameSuffix);

        /// <summary>"Surname, Given Suffix".</summary>
        public string FullNameReversed => Join(", ", FamilyName, Join(" ", GivenName, NameSuffix));

        /// <summary>Name-fact text of the parts.</summary>
        public static string Encode(string given, string surname, string suffix)
        {
            return Join(" ", Clean(given), "/" + Clean(surname) + "/", Clean(suffix));
        }

        /// <summary>Like Encode, but empty when every part is empty.</summary>
        public static string EncodeOrEmpty(string given, string surname, string suffix)
        {
            if (Clean(given).Length == 0 && Clean(surname).Length == 0 && Clean(suffix).Length == 0)
            {
                return string.Empty;
            }
            return Encode(given, surname, suffix);
        }

        /// <summary>The parts of name-fact text; empty parts for null text.</summary>
        public static PersonName Decode(string text)
        {
            text = Clean(text);
            int open = text.IndexOf('/');
            int close = open < 0 ? -1 : text.IndexOf('/', open + 1);
            if (close > open)
            {
                return new PersonName(text.Substring(0, open), text.Substring(open + 1, close - open - 1), text.Substring(close + 1));
            }
            int space = text.LastIndexOf(' ');
            if (space < 0)
            {
                return new PersonName(text.Replace("/", string.Empty), null, null);
            }
            return new PersonName(text.Substring(0, space), text.Substring(space + 1).Replace("/", string.Empty), null);
        }

        public override string ToString()
        {
            return FullName;
        }

        private static string Clean(string part)
        {
            return string.Join(" ", (part ?? string.Empty).Split(new[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        private static string Join(string separator, params string[] parts)
        {
            var list = new List<string>();
            foreach (string part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    list.Add(part);
                }
            }
            return string.Join(separator, list);
        }
    }
}
