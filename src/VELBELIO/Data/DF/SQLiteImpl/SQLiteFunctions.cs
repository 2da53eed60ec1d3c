using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using TaldaTor.Shared;
using VELBELIO.Data.DB;

namespace VELBELIO.Data.DF.SQLiteImpl
{
    /// <summary>
    /// The SQL functions and the collation that the code's SQL names, registered for every
    /// connection: FORMAT_FACT_DATE_SIMPLE, FORMAT_PLACE_NAME_SIMPLE, VELBELIO_ArrayAdd/Contains/Drop,
    /// FORMAT_PERSON_NAME, FORMAT_PLACE_NAME, FORMAT_SOURCE_TITLE, PREDICATE_INT, REGEXP, ulike,
    /// GetTextFromRtf and the collation localized_caseinsensitive. Managed values a query needs (a predicate, a formatter)
    /// are handed over as a key made by <see cref="RegisterArgument"/>.
    /// </summary>
    public static class SQLiteFunctions
    {
        private static readonly object RegisterLock = new object();
        private static bool _registered;
        private static readonly ConcurrentDictionary<string, object> Arguments = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, HashSet<long>> Arrays = new ConcurrentDictionary<string, HashSet<long>>();
        private static readonly ConcurrentDictionary<string, Regex> Regexes = new ConcurrentDictionary<string, Regex>();

        /// <summary>Registers the functions once; connections opened afterwards have them.</summary>
        public static void EnsureRegistered()
        {
            lock (RegisterLock)
            {
                if (_registered)
                {
                    return;
                }
                foreach (Type type in typeof(SQLiteFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                {
                    if (typeof(SqliteFunction).IsAssignableFrom(type))
                    {
                        SqliteFunction.RegisterFunction(type);
                    }
                }
                _registered = true;
            }
        }

        /// <summary>Keeps a managed value for the SQL functions and returns the key that names it in SQL.</summary>
        public static string RegisterArgument(object value)
        {
            string key = Guid.NewGuid().ToString("N");
            Arguments[key] = value;
            return key;
        }

        public static void ReleaseArgument(string key)
        {
            object removed;
            if (key != null)
            {
                Arguments.TryRemove(key, out removed);
            }
        }

        private static object Argument(object key)
        {
            object value;
            string text = key as string;
            return text != null && Arguments.TryGetValue(text, out value) ? value : null;
        }

        private static string Text(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Display text of stored fact date text.</summary>
        [SqliteFunction(Name = "FORMAT_FACT_DATE_SIMPLE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class FormatFactDateSimple : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = Text(args[0]);
                return text == null ? string.Empty : text.DecodeDate()?.ToString() ?? string.Empty;
            }
        }

        /// <summary>Place text of a stored place name, without its place-authority part.</summary>
        [SqliteFunction(Name = "FORMAT_PLACE_NAME_SIMPLE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class FormatPlaceNameSimple : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Text(args[0]).DecodePlaceName()?.Text ?? string.Empty;
            }
        }

        /// <summary>FORMAT_PLACE_NAME(name[, formatter key]): the place text of a stored place name; NULL stays NULL.</summary>
        [SqliteFunction(Name = "FORMAT_PLACE_NAME", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class FormatPlaceName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = args.Length > 0 ? Text(args[0]) : null;
                return text == null ? (object)DBNull.Value : text.DecodePlaceName()?.Text ?? string.Empty;
            }
        }

        /// <summary>
        /// FORMAT_PERSON_NAME(name[, formatter key, extra values...]): the full name of a name
        /// column or of name-fact text ("Given /Surname/ Suffix"); NULL stays NULL so NULLS LAST works.
        /// </summary>
        [SqliteFunction(Name = "FORMAT_PERSON_NAME", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class FormatPersonName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = args.Length > 0 ? Text(args[0]) : null;
                if (text == null)
                {
                    return DBNull.Value;
                }
                if (text.IndexOf('/') < 0)
                {
                    return text;
                }
                PersonName name = PersonName.Decode(text);
                var format = Argument(args.Length > 1 ? args[1] : null) as Tuple<PersonFormatInfo, string>;
                return format != null && format.Item2 == "R" ? name.FullNameReversed : name.FullName;
            }
        }

        /// <summary>FORMAT_SOURCE_TITLE(title[, formatter key, extra values...]): the title; NULL stays NULL.</summary>
        [SqliteFunction(Name = "FORMAT_SOURCE_TITLE", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class FormatSourceTitle : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = args.Length > 0 ? Text(args[0]) : null;
                return text == null ? (object)DBNull.Value : text.Trim();
            }
        }

        /// <summary>PREDICATE_INT(id, predicate key): 1 when the registered Predicate&lt;int&gt; holds for the id, else 0.</summary>
        [SqliteFunction(Name = "PREDICATE_INT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class PredicateInt : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                var predicate = Argument(args[1]) as Predicate<int>;
                if (predicate == null || args[0] == null || args[0] is DBNull)
                {
                    return 0L;
                }
                return predicate(unchecked((int)SQLiteValues.ToInt64(args[0]))) ? 1L : 0L;
            }
        }

        /// <summary>"value REGEXP pattern" (SQLite calls REGEXP(pattern, value)): 1 on a match, NULL value gives 0.</summary>
        [SqliteFunction(Name = "REGEXP", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class RegExp : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string pattern = Text(args[0]);
                string value = Text(args[1]);
                if (pattern == null || value == null)
                {
                    return 0L;
                }
                Regex regex = Regexes.GetOrAdd(pattern, p => new Regex(p, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                return regex.IsMatch(value) ? 1L : 0L;
            }
        }

        /// <summary>VELBELIO_ArrayAdd(key, id): adds the id to the set named by key; returns 1.</summary>
        [SqliteFunction(Name = "VELBELIO_ArrayAdd", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class ArrayAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                HashSet<long> set = Arrays.GetOrAdd(Text(args[0]) ?? string.Empty, k => new HashSet<long>());
                if (args[1] != null && !(args[1] is DBNull))
                {
                    lock (set)
                    {
                        set.Add(SQLiteValues.ToInt64(args[1]));
                    }
                }
                return 1L;
            }
        }

        /// <summary>VELBELIO_ArrayContains(key, id): 1 when the set named by key holds the id.</summary>
        [SqliteFunction(Name = "VELBELIO_ArrayContains", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class ArrayContains : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                HashSet<long> set;
                if (args[1] == null || args[1] is DBNull || !Arrays.TryGetValue(Text(args[0]) ?? string.Empty, out set))
                {
                    return 0L;
                }
                lock (set)
                {
                    return set.Contains(SQLiteValues.ToInt64(args[1])) ? 1L : 0L;
                }
            }
        }

        /// <summary>
        /// VELBELIO_ArrayDrop(key): frees the set named by key. Returns 1, so the generator's
        /// "WHERE VELBELIO_ArrayDrop(k) > 1" and "WHERE NOT VELBELIO_ArrayDrop(k)" add no row.
        /// </summary>
        [SqliteFunction(Name = "VELBELIO_ArrayDrop", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class ArrayDrop : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                HashSet<long> removed;
                Arrays.TryRemove(Text(args[0]) ?? string.Empty, out removed);
                return 1L;
            }
        }

        /// <summary>
        /// ulike(pattern, value[, escape]): LIKE that ignores case beyond ASCII ('%' any run, '_'
        /// one character, the escape character makes the next one literal); a NULL value gives 0.
        /// </summary>
        [SqliteFunction(Name = "ulike", Arguments = -1, FuncType = FunctionType.Scalar)]
        private sealed class ULike : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string pattern = args.Length > 0 ? Text(args[0]) : null;
                string value = args.Length > 1 ? Text(args[1]) : null;
                string escape = args.Length > 2 ? Text(args[2]) : null;
                if (pattern == null || value == null)
                {
                    return 0L;
                }
                Regex regex = Regexes.GetOrAdd("ulike\u0001" + escape + "\u0001" + pattern, k => LikeRegex(pattern, string.IsNullOrEmpty(escape) ? (char?)null : escape[0]));
                return regex.IsMatch(value) ? 1L : 0L;
            }
        }

        /// <summary>A LIKE pattern ('%' any run, '_' one character, escape before a literal one) as a whole-text, case-insensitive regular expression.</summary>
        internal static Regex LikeRegex(string pattern, char? escape)
        {
            var text = new System.Text.StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (escape.HasValue && c == escape.Value && i + 1 < pattern.Length)
                {
                    text.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '%')
                {
                    text.Append(".*");
                }
                else if (c == '_')
                {
                    text.Append('.');
                }
                else
                {
                    text.Append(Regex.Escape(c.ToString()));
                }
            }
            return new Regex(text.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }

        /// <summary>GetTextFromRtf(text): the plain text of RTF note text; other text unchanged, NULL stays NULL.</summary>
        [SqliteFunction(Name = "GetTextFromRtf", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class GetTextFromRtf : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string text = Text(args[0]);
                return text == null ? (object)DBNull.Value : VELBELIO.Shared.RtfFormatInfo.StripRtf(text);
            }
        }

        /// <summary>Case-insensitive comparison in the current culture.</summary>
        [SqliteFunction(Name = "localized_caseinsensitive", FuncType = FunctionType.Collation)]
        private sealed class LocalizedCaseInsensitive : SqliteFunction
        {
            public override int Compare(string param1, string param2)
            {
                return string.Compare(param1, param2, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
            }
        }
    }
}
