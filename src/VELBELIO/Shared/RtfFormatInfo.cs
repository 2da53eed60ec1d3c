using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Rich text (RTF) helpers.
    /// </summary>
    public static class RtfFormatInfo
    {
        /// <summary>
        /// Alternatives are tried in order: a control word with an optional signed number and one
        /// consumed delimiter space (groups 1, 2), then a hex escape (3), then a control symbol
        /// such as \{ or \\ (4), then a brace (5). A run of line breaks has no group and so adds
        /// nothing; any other single character is group 6.
        /// </summary>
        private static readonly Regex _token = new Regex(
            @"\\([a-z]{1,32})(-?\d{1,10})?[ ]?|\\'([0-9a-f]{2})|\\([^a-z])|([{}])|[\r\n]+|(.)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Groups whose content is not text.
        /// </summary>
        private static readonly HashSet<string> _destinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer", "headerl", "headerr",
            "headerf", "footerl", "footerr", "footerf", "fldinst", "listtable", "listoverridetable", "rsidtbl",
            "generator", "themedata", "colorschememapping", "datastore", "latentstyles", "filetbl", "revtbl",
            "xmlnstbl", "nonshppict", "author", "operator", "title", "subject", "keywords", "comment", "doccomm"
        };

        private static readonly Dictionary<string, string> _specialWords = new Dictionary<string, string>
        {
            { "par", "\n" }, { "line", "\n" }, { "sect", "\n\n" }, { "page", "\n\n" }, { "row", "\n" },
            { "cell", "|" }, { "tab", "\t" }, { "emdash", "\u2014" }, { "endash", "\u2013" },
            { "emspace", "\u2003" }, { "enspace", "\u2002" }, { "bullet", "\u2022" }, { "lquote", "\u2018" },
            { "rquote", "\u2019" }, { "ldblquote", "\u201C" }, { "rdblquote", "\u201D" }
        };

        private static readonly Encoding _ansi = GetAnsiEncoding();

        /// <summary>
        /// Plain text of an RTF document; text that is not RTF comes back unchanged.
        /// </summary>
        public static string StripRtf(string rtf)
        {
            // Input that is empty, or that does not start with {\rtf after leading whitespace
            // (case-sensitive), is returned unchanged.
            if (string.IsNullOrEmpty(rtf) || !rtf.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                return rtf;
            }

            var text = new StringBuilder();
            var stack = new Stack<Tuple<bool, int>>();
            var ignorable = false;
            var ucSkip = 1;
            var skip = 0;
            foreach (Match m in _token.Matches(rtf))
            {
                var word = m.Groups[1].Value;
                var hex = m.Groups[3].Value;
                var symbol = m.Groups[4].Value;
                var brace = m.Groups[5].Value;
                var ch = m.Groups[6].Value;
                if (brace.Length > 0)
                {
                    skip = 0;
                    if (brace == "{")
                    {
                        stack.Push(Tuple.Create(ignorable, ucSkip));
                    }
                    else if (stack.Count > 0)
                    {
                        var state = stack.Pop();
                        ignorable = state.Item1;
                        ucSkip = state.Item2;
                    }
                }
                else if (symbol.Length > 0)
                {
                    skip = 0;
                    if (symbol == "*")
                    {
                        ignorable = true;
                    }
                    else if (!ignorable)
                    {
                        // \~ becomes a no-break space, \_ a hyphen and \- (optional hyphen)
                        // nothing; other symbols such as \\, \{ and \} are kept literally.
                        text.Append(symbol == "~" ? "\u00A0" : symbol == "_" ? "-" : symbol == "-" ? "" : symbol);
                    }
                }
                else if (word.Length > 0)
                {
                    skip = 0;
                    var arg = m.Groups[2].Value;
                    // Marks the rest of the current group as ignorable; only the group's closing
                    // brace clears this.
                    if (_destinations.Contains(word))
                    {
                        ignorable = true;
                    }
                    else if (word == "uc")
                    {
                        ucSkip = arg.Length > 0 ? int.Parse(arg) : 1;
                    }
                    else if (ignorable)
                    {
                    }
                    else if (_specialWords.TryGetValue(word, out var special))
                    {
                        text.Append(special);
                    }
                    else if (word == "u" && arg.Length > 0)
                    {
                        var code = int.Parse(arg);
                        text.Append((char)(code < 0 ? code + 0x10000 : code));
                        skip = ucSkip;
                    }
                }
                else if (hex.Length > 0)
                {
                    if (skip > 0)
                    {
                        skip--;
                    }
                    else if (!ignorable)
                    {
                        text.Append(_ansi.GetString(new[] { Convert.ToByte(hex, 16) }));
                    }
                }
                else if (ch.Length > 0)
                {
                    if (skip > 0)
                    {
                        skip--;
                    }
                    else if (!ignorable)
                    {
                        text.Append(ch);
                    }
                }
            }

            // Trims trailing line breaks left by final \par or \sect words, along with any other
            // trailing whitespace.
            return text.ToString().TrimEnd();
        }

        private static Encoding GetAnsiEncoding()
        {
            try
            {
                // Windows-1252 is not built into every .NET runtime; if getting it throws, code
                // page 28591 (ISO-8859-1) is used instead.
                return Encoding.GetEncoding(1252);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }
    }
}
